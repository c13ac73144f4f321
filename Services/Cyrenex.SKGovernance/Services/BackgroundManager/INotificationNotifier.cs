using Cyrenex.SPMigrator.SKModels.Notifications;

namespace Cyrenex.SKGovernance.Services.BackgroundManager
{
    /// <summary>What the background job runs report back to: notifications for the user, and the end of a batch.</summary>
    public interface INotificationNotifier
    {
        void NotifyNotification(Notification notification);

        void NotifyJobCompledted();
    }
}
