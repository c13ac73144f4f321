/*
 * Code-behind of the send report dialog, a MahApps child window whose InitializeComponent builds
 * its XAML-defined controls.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.SendReportDialog
{
    /// <summary>
    /// Interaction logic for SendReportDialogView.xaml
    /// </summary>
    public partial class SendReportDialogView : ChildWindow
    {
        public SendReportDialogView()
        {
            InitializeComponent();
        }
    }
}
