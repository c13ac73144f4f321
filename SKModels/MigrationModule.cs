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
        Teams
    }
}
