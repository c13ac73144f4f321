/*
 * Code-behind for a MahApps child window that only loads the layout defined in its XAML.
 */
using System.Windows.Controls;
using MahApps.Metro.SimpleChildWindow;
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UserMembershipDialog
{
    /// <summary>
    /// Interaction logic for UserMembershipDialogView.xaml
    /// </summary>
    public partial class UserMembershipDialogView : ChildWindow
    {
        public UserMembershipDialogView()
        {
            // Builds the XAML-declared controls.
            InitializeComponent();
        }
    }
}
