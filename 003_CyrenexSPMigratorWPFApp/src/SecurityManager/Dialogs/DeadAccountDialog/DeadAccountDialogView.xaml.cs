/*
 * Code-behind declaring the view as a MahApps.Metro SimpleChildWindow ChildWindow; its
 * parameterless constructor has an empty body, adding no setup beyond the base class.
 */
using NormeZo;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.DeadAccountDialog
{
    /// <summary>
    /// Interaction logic for DeadAccountDialogView.xaml
    /// </summary>
    public partial class DeadAccountDialogView : MahApps.Metro.SimpleChildWindow.ChildWindow
    {


        public DeadAccountDialogView()
        {
        }
    }
}
