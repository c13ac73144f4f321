/*
 * Forwards each tree item expansion to the SiteTreeViewModel, passing the expanded item's
 * ResourceNode.
 */
using System.Windows;
using System.Windows.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// Interaction logic for SiteTreeView.xaml
    /// </summary>
    public partial class SiteTreeView : UserControl
    {
        public SiteTreeView()
        {
            InitializeComponent();
            
        }

        private void TreeViewItem_OnExpanded(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the item that was expanded, even a nested one, because Expanded
            // bubbles up; node is null when its DataContext is not a ResourceNode.
            var node = ((TreeViewItem)e.OriginalSource).DataContext as ResourceNode;

            var vm = this.DataContext as SiteTreeViewModel;
            vm.NodeExpanded(node);
        }
    }
}
