namespace Cyrenex.SPMigrator.SKModels.Notifications
{
    /// <summary>
    /// The part of the program a notification comes from; Authenticator ones ask the user to sign
    /// in again.
    /// </summary>
    public enum NotificationModuleType
    {
        Migration,
        Scheduled,
        Azure,
        SharePointGovernance,
        Authenticator,
        SecurityManager
    }
}
