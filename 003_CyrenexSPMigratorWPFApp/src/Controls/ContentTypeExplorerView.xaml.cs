using System.Windows.Controls;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using MahApps.Metro.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Interaction logic for ContentTypeExplorerView.xaml
    /// </summary>
    public partial class ContentTypeExplorerView : UserControl
    {
        public ContentTypeExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>The grid's selection is the explorer's: the screen copies the selected content types.</summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ContentTypeExplorerViewModel)?.OnItemSelected(siteclmLst.SelectedItems);
        }
    }
}
