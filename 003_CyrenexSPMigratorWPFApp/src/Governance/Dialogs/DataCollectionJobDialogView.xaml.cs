using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Interaction logic for DataCollectionJobDialogView.xaml
    /// </summary>
    public partial class DataCollectionJobDialogView : ChildWindow
    {
    }
}
