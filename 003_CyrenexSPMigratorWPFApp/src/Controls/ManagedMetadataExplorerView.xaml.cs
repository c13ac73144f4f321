/*
 * Forwards each expanded tree item whose data is a term group or term set to the view model's
 * ItemExpanded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Interaction logic for ManagedMetadataExplorerView.xaml
    /// </summary>
    public partial class ManagedMetadataExplorerView
    {
        public ManagedMetadataExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Re-read on each access; null whenever DataContext is not this view model type.
        /// </summary>
        private ManagedMetadataExplorerViewModel vm => DataContext as ManagedMetadataExplorerViewModel;

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles, so OriginalSource rather than sender gives the item actually
            // expanded; items bound to any other type are ignored.
            if (((ItemsControl)e.OriginalSource).DataContext is MetaDataTermGroup)
                vm.ItemExpanded(((ItemsControl)e.OriginalSource).DataContext as MetaDataTermGroup);

            if (((ItemsControl)e.OriginalSource).DataContext is MetaDataTermSet)
                vm.ItemExpanded(((ItemsControl)e.OriginalSource).DataContext as MetaDataTermSet);
        }
    }
}
