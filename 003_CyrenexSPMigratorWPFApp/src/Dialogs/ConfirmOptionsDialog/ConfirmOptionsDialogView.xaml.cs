using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.ConfirmOptionsDialog
{
    public partial class ConfirmOptionsDialogView : ChildWindow
    {
    }
}
