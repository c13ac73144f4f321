/*
 * Code-behind for the access request settings dialog, a MahApps ChildWindow subclass with an empty
 * constructor and no logic of its own.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    /// <summary>
    /// Interaction logic for AccessRequestsSettingsDialogView.xaml
    /// </summary>
    public partial class AccessRequestsSettingsDialogView : ChildWindow
    {
        public AccessRequestsSettingsDialogView()
        {
        }

    }
}
