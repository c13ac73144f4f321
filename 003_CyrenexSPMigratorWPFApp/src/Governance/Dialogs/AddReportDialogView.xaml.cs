using MahApps.Metro.SimpleChildWindow;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Interaction logic for AddReportDialogView.xaml
    /// </summary>
    public partial class AddReportDialogView : ChildWindow
    {
        
    }
}
