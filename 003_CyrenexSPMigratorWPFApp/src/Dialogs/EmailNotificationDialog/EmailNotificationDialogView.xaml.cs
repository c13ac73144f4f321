using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.EmailNotificationDialog
{
    public partial class EmailNotificationDialogView : ChildWindow
    {
    }
}
