using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ManageGroupsDialog
{
    /// <summary>
    /// Interaction logic for ManageGroupsView.xaml
    /// </summary>
    public partial class ManageGroupsDialogView : ChildWindow
    {
        /// <summary>
        /// Only the ChildWindow base constructor runs here; this body adds nothing.
        /// </summary>
        public ManageGroupsDialogView()
        {
        }        
    }
}
