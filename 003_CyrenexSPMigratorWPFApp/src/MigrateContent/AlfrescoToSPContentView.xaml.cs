namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for AlfrescoToSPContentView.xaml
    /// </summary>
    public partial class AlfrescoToSPContentView
    {
        /// <summary>
        /// InitializeComponent builds the busy indicators and content slots declared in the XAML.
        /// </summary>
        public AlfrescoToSPContentView()
        {
            InitializeComponent();
        }
    }
}
