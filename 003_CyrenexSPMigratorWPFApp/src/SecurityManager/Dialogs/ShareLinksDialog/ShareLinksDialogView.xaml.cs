/*
 * Code-behind for the share-links dialog, a MahApps child window.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ShareLinksDialog
{
    public partial class ShareLinksDialogView : ChildWindow
    {
        public ShareLinksDialogView()
        {
        }
    }
}
