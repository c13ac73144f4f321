using Cyrenex.SPMigrator.SKModels.Notifications;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.ToastNotfications.NotificationManager
{
    /// <summary>
    /// Interface for notication manager
    /// </summary>
    public interface INotificationManager
    {
        /// <summary>
        /// Shows the notification based on Notification message details
        /// </summary>
        /// <param name="notification">Notification object</param>
        Task NotifyToast(SKModels.Notifications.Notification notification);

        /// <summary>
        /// Separate entry for scheduled-item notices; takes the same Notification type as
        /// NotifyToast and completes asynchronously.
        /// </summary>
        Task NotifyScheduledItemToast(SKModels.Notifications.Notification notification);
    }
}
