namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for AlfrescoHomeView.xaml
    /// </summary>
    public partial class AlfrescoHomeView
    {
        /// <summary>
        /// InitializeComponent loads the XAML, so it must run before named elements are used.
        /// </summary>
        public AlfrescoHomeView()
        {
            InitializeComponent();
        }
    }
}
