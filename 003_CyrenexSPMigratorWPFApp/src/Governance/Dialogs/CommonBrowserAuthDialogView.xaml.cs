using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Interaction logic for CommonBrowserAuthDialogView.xaml
    /// </summary>
    public partial class CommonBrowserAuthDialogView : ChildWindow
    {
    }
}
