/*
 * Code-behind for the remove web permissions dialog, a ChildWindow subclass whose constructor only
 * calls InitializeComponent to load its XAML markup.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    /// <summary>
    /// Interaction logic for RemoveWebPermissionsDialogView.xaml
    /// </summary>
    public partial class RemoveWebPermissionsDialogView : ChildWindow
    {
        #region Construcotr
        public RemoveWebPermissionsDialogView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
