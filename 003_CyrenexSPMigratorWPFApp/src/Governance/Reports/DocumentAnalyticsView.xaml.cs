/*
 * Code-behind for a WPF user control whose constructor only builds the layout declared in its XAML
 * through InitializeComponent.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Reports
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DocumentAnalyticsView.xaml
    /// </summary>
    public partial class DocumentAnalyticsView : UserControl
    {
        public DocumentAnalyticsView()
        {
            InitializeComponent();
        }
    }
}
