using MahApps.Metro.SimpleChildWindow;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Interaction logic for AdvanceFilterDialogView.xaml
    /// </summary>
    public partial class AdvanceFilterDialogView : ChildWindow
    {
    }
}
