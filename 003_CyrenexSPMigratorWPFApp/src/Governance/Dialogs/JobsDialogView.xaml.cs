using MahApps.Metro.SimpleChildWindow;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Interaction logic for JobsDialogView.xaml
    /// </summary>
    public partial class JobsDialogView : ChildWindow
    {
    }
}
