using MahApps.Metro.SimpleChildWindow;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionsMappingsDialog
{
    /// <summary>
    /// Interaction logic for PermissionsMappingDialogView.xaml
    /// </summary>
    public partial class PermissionsMappingDialogView : ChildWindow
    {
    }
}
