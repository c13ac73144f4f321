/*
 * Code-behind for the alert dialog's child window; its one constructor only loads the markup of
 * the matching XAML file.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AlertMessageDialog
{
    /// <summary>
    /// Interaction logic for AlertMessageDialogView.xaml
    /// </summary>
    public partial class AlertMessageDialogView : ChildWindow
    {
        public AlertMessageDialogView()
        {
            InitializeComponent();
        }
    }
}
