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
        // A run started by the scheduler (its job's own kind is MigrationConfigPackage.ScheduledMigrationModule),
        // a content migration run without the user (its items' warnings and errors never stop it), and a content
        // migration from another SharePoint hoster (its stop rules read the migration template, as a SharePoint copy's do).
        Scheduled,
        ContentMigration_Silent,
        ContenetMigrationFromOtherSharePointHosters,
        // A SharePoint lists inventory (the migration screen's inventory report).
        List,
        // The governance dashboard: its job-created dialog links to the governance settings.
        GovernanceDashboard,
        // The modules the mapping and option dialogs tell apart (what the source columns and content types
        // are read from, and the key a mapping is saved under): SharePoint groups, EngDrop, file system
        // imports (to a library, a drive, a folder; from a spreadsheet, IQ, Avedas, VEDocMgr exports;
        // several files; e-files), SharePoint to file system, SharePoint and Teams both ways, and the
        // SharePoint smart mapping copy.
        SharePointGroupsMigration,
        EngDropToSharePoint,
        FileSystemToSharePoint,
        FileSystemToDrive,
        FileSystemToSPFolder,
        FileSystemToDocLibrary,
        FileSystemLibraryToLibrary,
        FileSystemIQ2Library,
        FileSystemAvedas2Library,
        FileSystemVEDocMgrTLVToLibrary,
        VEDocMgrToLibrary,
        MultipleFilesMigration,
        EFile,
        SPToFileSystem,
        SPtoMSTeams,
        MSTeamstoSP,
        S2SmartMapping,
        // The users and groups mapping step's modules: Slack to Teams (chats and connect, from an export file or
        // the API, channels and direct messages), Teams chats and connect, Google Chat, file system to a team site
        // or environment, Slack to SharePoint, and the SharePoint groups, permissions, library and Teams user steps.
        SlackToTeamsF1,
        SlackToTeamsFileConnect,
        SlackToTeamsFileChat,
        SlackToTeamsConnect,
        SlackToTeamsChannels,
        SlackToTeamsDMs,
        TeamsChatToTeamsChat,
        TeamsConnectToTeamsConnect,
        GChatToTeams,
        FileSystemToTeamsSite,
        FileSystemToTeamsEnv,
        SlackToSharePoint,
        SlackToSharePointChannels,
        SPGroups,
        SPPermissions,
        DocumentLibrary,
        TeamsMessagingProvider,
        TeamsUsersAndGroups,
        // The Slack settings step's kinds of conversation (direct and group messages, public and private
        // channels), and the Jira and ClickUp sources its review step words apart.
        SlackDirectMessage,
        SlackGroupDirectMessage,
        SlackPublicChannel,
        SlackPrivateChannel,
        Jira,
        ClickUp,
        // The content options' module of the SharePoint smart mapping of a whole site.
        S2SmartMappingForSite,
        // The Slack migrator (Slack to Slack and its connection steps) and the Slack to Teams wizard, as the
        // Teams connection step tells them apart.
        SlackMigrator,
        SlackToTeamsMigrator,
        // The content migration, import and export screens' modules: Alfresco to Teams or SharePoint, a list exported to a database, a library exported to the file system, InfoPath forms
        AlfrescoTeamsSharepoint,
        SourceToTargetDatabase,
        ExportToFileSystem,
        InfoPathForms,
        // The licence package of the Google (G Suite) imports the migration home switches on.
        GSuite,
        // Other names of members above (aliases stay last, so no member after them takes their value).
        SpToTeams = SPToTeams,
        TeamsToTeams = TeamToTeams,
        // The SharePoint migration screens' names for the site-object and content migrations.
        Migration = MigrateSiteObjects,
        ContentMigration = MigrateContent,
        // The Alfresco content options' name of a document migration.
        Document = Documents,
        // The content options' names of the cloud imports.
        BoxToO365 = BoxToMO365,
        DropBoxToO365 = DropboxToMO365,
        GoogleDriveToO365 = GoogleDriveToMO365,
        OneDriveToO365 = OneDriveToMO365,
        // The import of a spreadsheet's rows into a list (its mapping reads the sheet's columns).
        Excel = FileSystemToDocLibrary,
        // The Alfresco to SharePoint migration, as the mapping dialogs name it.
        AlfrescoToSharePoint = AlfrescoToSPO,
        // The report module of the SharePoint site objects migration screen.
        SPMigrator = MigrateSiteObjects,
        // The scheduled run screen's names: the SharePoint copy (scheduled or not), the scheduled export,
        // the import from a spreadsheet and the Teams/Slack kinds its report is stamped with.
        SharePointMigration = MigrateSiteObjects,
        Scheduled_SPMigration = MigrateSiteObjects,
        Scheduled_SharePointMigration = MigrateSiteObjects,
        Scheduled_ExportFromSharePoint = Export,
        ImportFromExcel = ExcelImport,
        MigrateToTeams_SPToTeams = SPToTeams,
        MigrateToTeams_TeamsToTeams = TeamToTeams,
        MigrateToTeams_ContentMigration = TeamToTeamsContent,
        MigrateToTeams_SlackToTeams = SlackToTeams,
        MigrateToTeams_SlackContentToTeams = SlackToTeamsContent,
        MigrateToTeams_SlackChatsToTeams = SlackToTeamsDM,
        // The scheduled Teams to Teams settings screen's name.
        Teams_To_Teams = TeamToTeams,
        // The import and export screens' other names.
        BoxImport = BoxToMO365,
        Dropbox = DropboxToMO365,
        OneDrive = OneDriveToMO365,
        ImportContent = Import,
        // The content options' names of the file system import to Microsoft 365 (the import screen's module)
        // and of the import whose files and metadata a spreadsheet lists (manual process).
        FileSystemToO365 = Import,
        ManualProcess = ImportWithExternalMetadata,
        ImportMetadataExcel = ImportWithExternalMetadata,
        SiteContent = MigrateContent,
        SiteContentMigration = MigrateContent,
        // The migration home's licence package names: site objects, metadata bulk edit, import with metadata in a spreadsheet, Box.
        SiteObjects = MigrateSiteObjects,
        MetadataBulkEdit = BulkMetaDataUpdate,
        ImportMetadataInExcel = ImportWithExternalMetadata,
        Box = BoxToMO365,
        // The SharePoint to Teams wizard's name for its module (its jobs run as SPToTeams ones).
        GraphTeams = SPToTeams,
        // The bulk edit screen's sessions: an edit in place, a sheet import into the list and a sheet export of it.
        BulkEdit = BulkMetaDataUpdate,
        BulkImport = 2000,
        BulkExport,
        // The file system to Teams wizard's and its scheduled settings' names for its module, and the Teams
        // source team picker's name for the Teams to Teams content wizard.
        FileSystem_Teams = FileSystemToTeams,
        TeamsFS = FileSystemToTeams,
        TeamsMigrationContent = TeamsToTeamsContent,
        // The Teams to Teams content wizard, the tab that opens it and its scheduled settings screen name the
        // module the scheduled runner runs it under (TeamToTeamsContent); the file system content wizard's name.
        TeamsToTeamsContent = TeamToTeamsContent,
        TeamsContentMigration = TeamToTeamsContent,
        ToTeams = TeamToTeamsContent,
        FileSystemTeams = FileSystemToTeamsContent,
        // Governance data-collection jobs the scheduler runs on this machine without the user.
        GovernanceStateless = 1000,
        // The Slack home's licence checks name the user messages and private channel modules so.
        SKSlackToTeams = SlackUserMessages,
        SKSlackToTeamsPrivateChannel = SlackPrivateChannels,
        // The Slack wizards' other names: private channels, channel contents and user chats.
        SLACKPRIVATECHANNELS = SlackPrivateChannels,
        MsTeams = SlackToTeamsContent,
        SlackToTeamsChatMigration = SlackUserMessages,
        // The scheduled Slack settings screens' names for the channels, contents and conversations jobs.
        SlackToMSTeams = SlackToTeams,
        ContentMigrationSlackToTeams = SlackToTeamsContent,
        Slack_To_Teams = SlackToTeamsConversations,
        // Slack files taken into OneDrive (the chat wizard skips the admin check for it).
        SlackToOneDrive = GovernanceStateless + 1
    }
}
