using Cyrenex.SPMigrator.WPF.App.Controls;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsSPResourceExplorer
{
    /// <summary>
    /// Interaction logic for TeamsSPResourceExplorerView.xaml
    /// </summary>
    public partial class TeamsSPResourceExplorerView : UserControl
    {
        public TeamsSPResourceExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>A double-clicked web is entered (its sub webs listed).</summary>
        private async void OnResourceDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DataContext is TeamsSPResourceExplorerViewModel explorer && lstResources.SelectedItem is ResourceNode node)
                await explorer.DrillDown(node);
        }
    }
}
