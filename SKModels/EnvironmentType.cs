namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The kind of system a migration report's source or destination is: a SharePoint site (the
    /// default), a local file system, a Slack workspace or Microsoft Teams.
    /// </summary>
    public enum EnvironmentType
    {
        SharePoint,
        FileSystem,
        SlackClassic,
        Teams
    }
}
