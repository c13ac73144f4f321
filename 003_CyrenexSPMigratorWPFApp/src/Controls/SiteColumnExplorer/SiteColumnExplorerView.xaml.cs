using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls.SiteColumnExplorer
{
    /// <summary>
    /// Interaction logic for SiteColumnExplorerView.xaml
    /// </summary>
    public partial class SiteColumnExplorerView : UserControl
    {
        public SiteColumnExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>The grid's selection is the explorer's: the screen copies the selected columns.</summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as SiteColumnExplorerViewModel)?.OnItemSelected(siteclmLst.SelectedItems);
        }
    }
}
