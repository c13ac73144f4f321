using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.EmailNotificationDialog
{
    public partial class EmailNotificationDialogView : ChildWindow
    {
        /// <summary>Loads the warning's XAML: its text and the Continue and Close buttons.</summary>
        public EmailNotificationDialogView()
        {
            InitializeComponent();
        }
    }
}
