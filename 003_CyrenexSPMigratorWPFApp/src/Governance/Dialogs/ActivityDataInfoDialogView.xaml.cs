using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Interaction logic for ActivityDataInfoDialogView.xaml
    /// </summary>
    public partial class ActivityDataInfoDialogView : ChildWindow
    {
    }
}
