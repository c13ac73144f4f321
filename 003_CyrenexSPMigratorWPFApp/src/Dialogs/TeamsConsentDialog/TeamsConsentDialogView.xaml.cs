/*
 * Code-behind of the Teams consent dialog, a MahApps child window whose InitializeComponent builds
 * its XAML-defined controls.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.TeamsConsentDialog
{
    /// <summary>
    /// Interaction logic for TeamsConsentDialogView.xaml
    /// </summary>
    public partial class TeamsConsentDialogView : ChildWindow
    {
        public TeamsConsentDialogView()
        {
            InitializeComponent();
        }
    }
}
