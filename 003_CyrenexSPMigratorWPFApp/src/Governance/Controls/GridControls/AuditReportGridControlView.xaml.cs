/*
 * Code-behind for the audit report grid user control; its constructor only loads the layout
 * defined in XAML through InitializeComponent.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AuditReportGridControlView.xaml
    /// </summary>
    public partial class AuditReportGridControlView : UserControl
    {
        public AuditReportGridControlView()
        {
            InitializeComponent();
        }
    }
}
