using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.AddUserDialog
{
    /// <summary>The add-users dialog: a people picker and the Add button (AddUserDialogViewModel).</summary>
    public partial class AddUserDialogView : ChildWindow
    {
        public AddUserDialogView()
        {
            InitializeComponent();
        }
    }
}
