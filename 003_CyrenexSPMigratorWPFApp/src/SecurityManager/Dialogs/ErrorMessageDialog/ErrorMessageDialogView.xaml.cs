/*
 * Code-behind for the error message dialog, a MahApps ChildWindow. The class adds nothing beyond
 * an empty public constructor.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ErrorMessageDialog
{
    /// <summary>
    /// Interaction logic for ErrorMessageDialogView.xaml
    /// </summary>
    public partial class ErrorMessageDialogView : ChildWindow
    {
        public ErrorMessageDialogView()
        {
        }
    }
}
