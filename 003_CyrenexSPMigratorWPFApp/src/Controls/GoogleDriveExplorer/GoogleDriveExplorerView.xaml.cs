namespace Cyrenex.SPMigrator.WPF.App.Controls.GoogleDriveExplorer
{
    /// <summary>
    /// Interaction logic for GoogleDriveExplorerView.xaml
    /// </summary>
    public partial class GoogleDriveExplorerView
    {
        /// <summary>
        /// Buttons named RollUp and RefreshCollection bind to same-named view-model methods by
        /// Caliburn.Micro convention.
        /// </summary>
        public GoogleDriveExplorerView()
        {
            InitializeComponent();
        }
    }
}
