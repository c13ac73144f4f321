/*
 * Code-behind for the data grid filter child window; the constructor is empty.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.DataGridFilterDialog
{
    public partial class DataGridFilterDialogView : ChildWindow
    {
        public DataGridFilterDialogView()
        {
        }
    }
}
