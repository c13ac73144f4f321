/*
 * Code-behind for the access requests dialog, a MahApps ChildWindow subclass whose constructor
 * body is empty, so the class adds no behaviour of its own.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    /// <summary>
    /// Interaction logic for AccessRequestsDialogView.xaml
    /// </summary>
    public partial class AccessRequestsDialogView : ChildWindow
    {
        public AccessRequestsDialogView()
        {
        }
    }
}
