namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Kind of SharePoint object a report row stands for.
    /// DocFile names the same file row that the content migrator creates as File, so it is the same value.
    /// </summary>
    public enum SharePointSiteObject
    {
        Content,
        File,
        DocFile = File,
        Folder,
        Library,
        List,
        ListAndLibrary,
        ListColumnMapping,
        ListSiteColumn,
        Site,
        Web,
        SharePointFolder,
        ListAttachment,
        SharePointView,
        // Tree nodes the resource explorers show: a farm's web applications, Microsoft 365 group
        // sites and Teams channel sites, and None for a node that only carries a message.
        None,
        SPWebApplication,
        O365Group,
        O365SiteChannel,
        // Teams migration rows: a team, one of its channels, a chat between users.
        Team,
        CHANNEL,
        TeamsChatsContents
    }
}
