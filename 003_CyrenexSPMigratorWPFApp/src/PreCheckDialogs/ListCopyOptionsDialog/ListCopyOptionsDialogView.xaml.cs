/*
 * Code-behind for the list copy options dialog, a MahApps.Metro ChildWindow; the option state and
 * the Copy command live in ListCopyOptionsDialogViewModel.
 */
using Caliburn.Micro;
using MahApps.Metro.SimpleChildWindow;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ListCopyOptionsDialog
{
    /// <summary>
    /// Interaction logic for ListCopyOptionsDialogView
    /// </summary>
    public partial class ListCopyOptionsDialogView : ChildWindow
    {
        #region Constructor
        public ListCopyOptionsDialogView()
        {
        }
        #endregion

    }

}
