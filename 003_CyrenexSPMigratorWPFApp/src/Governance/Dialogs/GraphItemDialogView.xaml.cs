using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Interaction logic for GraphItemDialogView.xaml
    /// </summary>
    public partial class GraphItemDialogView : ChildWindow
    {
    }
}
