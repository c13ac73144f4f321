/*
 * Code-behind for the audit report logs dialog, a ChildWindow subclass with an empty constructor
 * and no members.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    /// <summary>
    /// Interaction logic for AuditReportLogsDialogView.xaml
    /// </summary>
    public partial class AuditReportLogsDialogView : ChildWindow
    {
        public AuditReportLogsDialogView()
        {

        }
    }
}
