/*
 * Code-behind for the external user permissions dialog, a MahApps ChildWindow. It declares only an
 * empty public constructor.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ExternalUserPermissionsDialog
{
    /// <summary>
    /// Interaction logic for ExternalUserPermissionsDialogView.xaml
    /// </summary>
    public partial class ExternalUserPermissionsDialogView : ChildWindow
    {
        public ExternalUserPermissionsDialogView()
        {
        }
    }
}
