namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// Tells the shell the notification history changed, so it recounts the unread notifications.
    /// </summary>
    public class NotificationCountMessage
    {
    }
}
