using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Notifications.NotificationErrorDialog
{
    /// <summary>
    /// Interaction logic for NotificationErrorDialogView.xaml
    /// </summary>
    public partial class NotificationErrorDialogView : UserControl
    {
    }
}
