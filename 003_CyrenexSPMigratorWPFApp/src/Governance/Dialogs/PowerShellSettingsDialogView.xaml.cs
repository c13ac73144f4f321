/*
 * Code-behind for the PowerShell settings child window; its constructor only loads the XAML, and
 * the view model holds the dialog's logic.
 */
using MahApps.Metro.SimpleChildWindow;
using Cyrenex.SPMigrator.WPF.App.Properties;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Interaction logic for PowerShellSettingsDialogView.xaml
    /// </summary>
    public partial class PowerShellSettingsDialogView : ChildWindow
    {
        public PowerShellSettingsDialogView()
        {
            InitializeComponent();
        }
    }
}
