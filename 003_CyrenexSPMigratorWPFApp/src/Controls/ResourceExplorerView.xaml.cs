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

        /// <summary>The picked nodes (several where the explorer allows it) become the explorer's selection.</summary>
        private void OnResourcesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is ResourceExplorerViewModel explorer)
                explorer.OnResourcesSelected(lstResources.SelectedItems);
        }

        /// <summary>A double-clicked web is entered, a double-clicked list or library opened: the screen shows its items.</summary>
        private async void OnResourceDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DataContext is ResourceExplorerViewModel explorer && lstResources.SelectedItem is ResourceNode node)
                await explorer.DrillDown(node);
        }
    }
}
