/*
 * Code-behind of the licence activation dialog, a MahApps child window defined in XAML.
 */
namespace Cyrenex.SPMigrator.WPF.App.Licensing.ActivateLicenseDialog
{
    public partial class ActivateLicenseDialogView : MahApps.Metro.SimpleChildWindow.ChildWindow
    {
        public ActivateLicenseDialogView()
        {
            InitializeComponent();
        }
    }
}
