/*
 * Code-behind of the warning action dialog, a MahApps child window whose InitializeComponent
 * builds its XAML-defined controls.
 */
namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for WarningActionDialogView.xaml
    /// </summary>
    public partial class WarningActionDialogView : MahApps.Metro.SimpleChildWindow.ChildWindow
    {
        public WarningActionDialogView()
        {
            InitializeComponent();
        }
    }
}
