using Cyrenex.SPMigrator.SKModels.Notifications;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.NotificationManager
{
    /// <summary>
    /// The program's notification history, kept in its local store: toasts are saved here, marked
    /// read when seen, and the shell shows how many are still unread.
    /// </summary>
    public interface INotificationHistoryManager
    {
        Task SaveNotificationAsync(Notification notification);

        /// <summary>Writes back a saved notification (e.g. once it is read); one never saved is added.</summary>
        Task UpdateNotification(Notification notification);

        Task<int> GetUnReadNotificationsCount();
    }
}
