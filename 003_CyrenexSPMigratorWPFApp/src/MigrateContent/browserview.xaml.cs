using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for BrowserView.xaml
    /// </summary>
    public partial class BrowserView : UserControl
    {
        /// <summary>
        /// Only loads the XAML, whose sole content is a busy indicator.
        /// </summary>
        public BrowserView()
        {
            InitializeComponent();
        }
    }
}
