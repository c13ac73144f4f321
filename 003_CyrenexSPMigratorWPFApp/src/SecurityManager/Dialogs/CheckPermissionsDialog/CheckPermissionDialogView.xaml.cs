/*
 * Code-behind for the check-permissions child window; the constructor only loads the XAML-defined
 * layout through InitializeComponent.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.CheckPermissionsDialog
{
    using MahApps.Metro.SimpleChildWindow;

    /// <summary>
    /// Interaction logic for CheckPermissionDialogView.xaml
    /// </summary>
    public partial class CheckPermissionDialogView : ChildWindow
    {
        public CheckPermissionDialogView()
        {
            InitializeComponent();
        }
    }
}
