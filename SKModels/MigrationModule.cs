namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The product module (source kind) a migration runs for.
    /// ALFRESCO and Alfresco both guard the Alfresco-only code of the connectors, so they are one value.
    /// </summary>
    public enum MigrationModule
    {
        Alfresco,
        ALFRESCO = Alfresco,
        Documents,
        FileStructure,
        FileSystem,
        // Licensed parts of the program the shell's menu switches on: the CAML query builder (User),
        // Security Manager, Governance and PowerShell (Turbo).
        User,
        SecurityManager,
        Governance,
        Turbo,
        // Migration kinds the job lists and reports name (see ModelHelper.PrepareMigrationType).
        MigrateSiteObjects,
        MigrateContent,
        Export,
        Import,
        ExcelImport,
        DropboxToMO365,
        OneDriveToMO365,
        BoxToMO365,
        GoogleDriveToMO365,
        SPToTeams,
        TeamToTeams,
        TeamToTeamsContent,
        SlackToTeams,
        SlackToTeamsDM,
        SlackToTeamsContent,
        AlfrescoToSPO,
        SlackToTeamsUsersDM,
        SlackToTeamsPrivateChannel,
        BulkMetaDataUpdate,
        ImportWithExternalMetadata,
        // Security Manager report kinds.
        ManageSites,
        PermissionReport,
        // Modules whose resource explorers list the tenant's OneDrive sites beside its site collections.
        SharePointOnline,
        SharePoint,
        Exchange,
        OneDriveForBusiness,
        M365Transform,
        YammerGroups,
        DLGroups,
        GroupSite,
        Teams,
        // Scheduled job kinds the scheduling screens name: the SharePoint, Alfresco and Slack jobs,
        // and the Teams plan kinds (conversations, files, tabs, posts, planner, chats) whose jobs
        // may follow a master job.
        SPToSP,
        SpToSpOnline,
        SPOnlineToSP,
        GetWebBrowserItems,
        AlfrescoToSP,
        SPtoSlack,
        SlackToSlack,
        FSToSlack,
        SlackToTeamsDelta,
        TeamsToTeamsCustom,
        TeamsConversations,
        TeamsFiles,
        TeamsTab,
        TeamsPost,
        TeamsPlanner,
        TeamsChat,
        TeamsConvertTeamstoO365,
        TeamsConvertO365toTeams,
        Teams2FormCopy,
        Teams2TabsCopy,
        M365TeamsV2Copy,
        // Online backup and online migration runs, whose site pickers also offer OneDrive sites.
        BackupOnline,
        MigrationOnline,
        // The CAML query builder: its designer reads a list through the run it configures.
        CAMLQueryBuilder,
        // The Teams screens' modules: the wizards' headers (SharePoint, Teams, Slack chat and user content,
        // file system, each with its content variant) and the tabs the Teams home opens.
        SharepointToTeams,
        TeamsToTeamsContent,
        SlackToTeamsChat,
        SlackToTeamsUserContentChat,
        FileSystemToTeams,
        FileSystemToTeamsContent,
        FSToTeams,
        FSToTeamsContent,
        SlackToTeamsConversations,
        SlackUserMessages,
        SlackPrivateChannels,
        // The modules the Teams settings step tells apart: a team's migration, and a chat migration
        // (counted, with ContentMigration, as content).
        TeamsMigration,
        ChatMigration,
        // A team's channels migrated into Exchange public folders (their content, not the team).
        TeamsToPublicFolder,
        // Other names of members above (aliases stay last, so no member after them takes their value).
        SpToTeams = SPToTeams,
        TeamsToTeams = TeamToTeams,
        // The SharePoint migration screens' names for the site-object and content migrations.
        Migration = MigrateSiteObjects,
        ContentMigration = MigrateContent
    }
}
