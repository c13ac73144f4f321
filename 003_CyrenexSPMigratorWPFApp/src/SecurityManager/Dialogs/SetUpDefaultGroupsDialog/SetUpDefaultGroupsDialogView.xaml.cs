/*
 * Code-behind for a MahApps Metro child window that does nothing beyond loading its XAML-defined
 * layout in the constructor.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.SetUpDefaultGroupsDialog
{
    /// <summary>
    /// Interaction logic for SetUpDefaultGroupsDialogView.xaml
    /// </summary>
    public partial class SetUpDefaultGroupsDialogView : ChildWindow
    {
        public SetUpDefaultGroupsDialogView()
        {
            InitializeComponent();
        }
    }
}
