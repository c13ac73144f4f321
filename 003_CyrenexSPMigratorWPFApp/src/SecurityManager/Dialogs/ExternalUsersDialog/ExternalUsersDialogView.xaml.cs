/*
 * Code-behind for the external users dialog, a MahApps ChildWindow. The class adds only an empty
 * public constructor.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ExternalUsersDialog
{
    /// <summary>
    /// Interaction logic for ExternalUsersDialogView.xaml
    /// </summary>
    public partial class ExternalUsersDialogView : ChildWindow
    {
        public ExternalUsersDialogView()
        {
        }
    }
}
