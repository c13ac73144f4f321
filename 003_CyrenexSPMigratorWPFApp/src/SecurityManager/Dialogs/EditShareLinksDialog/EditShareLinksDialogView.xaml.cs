using MahApps.Metro.SimpleChildWindow;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.EditShareLinksDialog
{
    /// <summary>
    /// Interaction logic for EditShareLinksDialogView.xaml
    /// </summary>
    public partial class EditShareLinksDialogView : ChildWindow
    {
      
    }
}
