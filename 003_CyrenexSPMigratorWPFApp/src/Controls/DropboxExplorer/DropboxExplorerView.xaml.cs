namespace Cyrenex.SPMigrator.WPF.App.Controls.DropboxExplorer
{
    /// <summary>
    /// Interaction logic for DropboxExplorerView.xaml
    /// </summary>
    public partial class DropboxExplorerView
    {
        /// <summary>
        /// Double-click and selection go to OnItemDoubleClicked and OnItemSelected through
        /// cal:Message.Attach.
        /// </summary>
        public DropboxExplorerView()
        {
            InitializeComponent();
        }
    }
}
