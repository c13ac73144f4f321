namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The kind of a notification. Info and Logger ones are only toasted; the others are kept in
    /// the notification history. UI ones come from the screens themselves.
    /// </summary>
    public enum NotificationType
    {
        Information,
        Error,
        Info,
        Logger,
        UI
    }
}
