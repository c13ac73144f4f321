/*
 * A MahApps custom dialog whose code-behind only builds its XAML layout for the close-settings
 * view model.
 */
namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AppCloseDialog
{
    using MahApps.Metro.Controls.Dialogs;

    /// <summary>
    /// Interaction logic for AppCloseDialogView.xaml
    /// </summary>
    public partial class AppCloseDialogView : CustomDialog
    {
        public AppCloseDialogView()
        {
            InitializeComponent();
        }
    }
}
