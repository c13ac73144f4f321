using System.Windows.Controls;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using MahApps.Metro.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Interaction logic for ListItemExplorerView.xaml
    /// </summary>
    public partial class ListItemExplorerView : UserControl
    {
        public ListItemExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>The grid's selection is the explorer's: the screens copy the selected rows.</summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ListItemExplorerViewModel)?.OnItemSelected(bindedItems.SelectedItems);
        }

        /// <summary>A double-clicked folder is opened.</summary>
        private async void OnRowDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DataContext is ListItemExplorerViewModel explorer && bindedItems.SelectedItem is System.Data.DataRowView row)
                await explorer.OpenFolder(row);
        }
    }
}
