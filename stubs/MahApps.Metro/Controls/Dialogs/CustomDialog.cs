// Stand-in for MahApps.Metro's CustomDialog: a metro dialog whose content is the caller's own.
namespace MahApps.Metro.Controls.Dialogs
{
    public class CustomDialog : BaseMetroDialog
    {
    }
}
