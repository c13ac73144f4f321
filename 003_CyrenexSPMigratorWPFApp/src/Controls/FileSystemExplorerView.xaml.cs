using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Interaction logic for FileSystemExplorerView.xaml: the drives, then a folder's sub-folders and
    /// files; double-click opens a folder, Delete removes the selected items after a confirmation.
    /// </summary>
    public partial class FileSystemExplorerView : UserControl
    {
        public FileSystemExplorerView()
        {
            InitializeComponent();
        }
    }
}
