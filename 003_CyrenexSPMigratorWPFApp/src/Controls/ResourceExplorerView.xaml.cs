using System.Windows.Controls;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using MahApps.Metro.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Interaction logic for ResourceExplorerView.xaml
    /// </summary>
    public partial class ResourceExplorerView : UserControl
    {
        public ResourceExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>A double-clicked web is entered: the explorer lists its children.</summary>
        private async void OnResourceDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DataContext is ResourceExplorerViewModel explorer && lstResources.SelectedItem is ResourceNode node)
                await explorer.DrillDown(node);
        }
    }
}
