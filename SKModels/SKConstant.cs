using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Fixed values shared by the migrators: limits of SharePoint, batch size and report labels.
    /// </summary>
    public static class SKConstant
    {
        /// <summary>The licence dialog's messages: a licence or trial that expired, a data limit reached.</summary>
        public const string LicenseExpiredMessage = "Your license has expired. Please renew your license to continue.";
        public const string TrailLicenseExpiredMessage = "Your trial license has expired. Please activate a license to continue.";
        public const string DataUsageExceededMessage = "You have reached the data limit of your license. Please upgrade your license to continue.";

        /// <summary>
        /// The extra entropy EncryptionService mixes into the stored sign-in tokens it protects for
        /// the current Windows user (DPAPI); not a secret key on its own.
        /// </summary>
        public const string EncryptionKey = "Cyrenex.SPMigrator.StoredTokens";

        /// <summary>Separator of the segments of a source path.</summary>
        public const string PathSplitter = "/";

        /// <summary>A lower-case letter or digit followed by a capital: "$1 $2" splits a CamelCase property name into words.</summary>
        public const string CamelCaseRegExPattern = "([a-z0-9])([A-Z])";

        /// <summary>Name of the folder SharePoint keeps for list forms (lower case: it is matched in lowered URLs).</summary>
        public const string Forms = "forms";

        /// <summary>Number of items handled at once in one batch of tasks.</summary>
        public const int Max_Threads = 10;

        /// <summary>Longest decoded URL SharePoint Online accepts.</summary>
        public const int O365UrlLimit = 400;

        /// <summary>Longest URL SharePoint on premises accepts.</summary>
        public const int OnPremUrlLimit = 260;

        /// <summary>Longest file or folder name SharePoint Online accepts.</summary>
        public const int O365FolderNameLimit = 255;

        /// <summary>Longest file or folder name SharePoint on premises (before 2016) accepts.</summary>
        public const int OnpremFolderNameLimit = 128;

        /// <summary>Longest file or folder name SharePoint 2016 accepts.</summary>
        public const int Onprem2016FolderNameLimit = 260;

        /// <summary>Size in megabytes from which a file is uploaded in chunks (online).</summary>
        public const double MinLargeFileSize = 10;

        /// <summary>Largest file size in gigabytes SharePoint on premises accepts.</summary>
        public const double OnPremFileSize = 2;

        /// <summary>Item count above which a library is exported in batches (when chunked export is on).</summary>
        public const int ExportLargeItemLimit = 5000;

        /// <summary>Rows a sheet of a chunked spreadsheet export holds; the rest go to further sheets.</summary>
        public const int ExportLimitPerSheet = 100000;

        /// <summary>Longest path the Windows file APIs accept without the extended-length prefix.</summary>
        public const int FileSystemPathLimit = 256;

        /// <summary>Size recorded in the report for one exported list item row.</summary>
        public const double ListItemSize = 1024;

        /// <summary>The local path of the in-app browser's empty page (about:blank): the page shown between sign-ins.</summary>
        public const string BlankPath = "blank";

        /// <summary>Column of an export workbook: the item's absolute URL.</summary>
        public const string ItemAbsolutePath = "ItemAbsolutePath";

        /// <summary>Column of an export workbook: the file's name in the destination.</summary>
        public const string DestinationPath = "DestinationPath";

        /// <summary>Column of an export workbook: the local path of the exported file or attachments.</summary>
        public const string SourceFilePath = "SourceFilePath";

        /// <summary>Label of each kind of site object, written into the report rows.</summary>
        public static readonly Dictionary<SharePointSiteObject, string> SiteObjectTypes = new Dictionary<SharePointSiteObject, string>
        {
            { SharePointSiteObject.Content, "Content" },
            { SharePointSiteObject.File, "File" },
            { SharePointSiteObject.Folder, "Folder" },
            { SharePointSiteObject.Library, "Library" },
            { SharePointSiteObject.List, "List" },
            { SharePointSiteObject.ListAndLibrary, "List/Library" },
            { SharePointSiteObject.ListColumnMapping, "Column Mapping" },
            { SharePointSiteObject.ListSiteColumn, "List Column" },
            { SharePointSiteObject.Site, "Site" },
            { SharePointSiteObject.Web, "Web" },
            { SharePointSiteObject.SharePointFolder, "Folder" },
            { SharePointSiteObject.ListAttachment, "List Attachment" },
            { SharePointSiteObject.SharePointView, "View" },
            { SharePointSiteObject.Migration, "Migration" },
            { SharePointSiteObject.BoxFolder, "Folder" },
            { SharePointSiteObject.Token, "Token" },
            { SharePointSiteObject.USERS_DB, "Users" }
        };

        /// <summary>Title of a confirmation dialog.</summary>
        public const string Confirm = "Confirm";

        /// <summary>Question a confirmation dialog asks before something is deleted.</summary>
        public const string DeleteConfirmMessage = "Are you sure you want to delete?";
        public const string ClearAllConfirmMessage = "Are you sure you want to clear all the values?";
        public const string PermanentDeleteConfirmMessage = "The selected items will be deleted permanently from the disk. Are you sure you want to delete?";

        /// <summary>Folder of the saved mappings (MappingsStore), one JSON file a kind of mapping.</summary>
        public static readonly string MappingsFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Cyrenex", "Mappings");
        public static readonly string PermissionLevelPath = System.IO.Path.Combine(MappingsFolder, "PermissionLevelMappings.json");
        public static readonly string UsersOrGroupsPath = System.IO.Path.Combine(MappingsFolder, "UsersOrGroupsMappings.json");
        /// <summary>Files of the mapping dialogs' saved mappings: content types, list columns, file system properties, Alfresco properties.</summary>
        public static readonly string ContentMappingPath = System.IO.Path.Combine(MappingsFolder, "ContentTypeMappings.json");
        public static readonly string ColumnMappingPath = System.IO.Path.Combine(MappingsFolder, "ColumnMappings.json");
        public static readonly string FileSystemPropPath = System.IO.Path.Combine(MappingsFolder, "FileSystemPropertyMappings.json");
        public static readonly string AlfrescoColumnMappingPath = System.IO.Path.Combine(MappingsFolder, "AlfrescoColumnMappings.json");

        /// <summary>The properties every file has: the source columns a file system mapping always offers (they cannot be removed).</summary>
        public static readonly List<string> FileSystemDefaultColumns = new List<string> { "Name", "Title", "Created", "Modified", "Author", "Editor" };

        /// <summary>The summary properties of Office documents, offered beside a file's custom properties.</summary>
        public static readonly List<string> FileSummaryProperties = new List<string> { "Title", "Subject", "Author", "Keywords", "Comments", "Category", "Company", "Manager", "LastSavedBy" };

        /// <summary>Hidden list fields that are still migrated, so a mapping dialog offers them (enterprise keywords, approval status and comments).</summary>
        public static readonly List<string> FieldItemsMigrationRequired = new List<string> { "TaxKeywordTaxHTField", "_ModerationStatus", "_ModerationComments" };
        public static readonly string SiteTemplatePath = System.IO.Path.Combine(MappingsFolder, "SiteTemplateMappings.json");

        // Tab tooltips of the migration screens (first line: what the tab does; the second names its sites).
        public const string SiteObjectstMigration = "Site Objects Migration";
        public const string SiteContentMigration = "Site Content Migration";
        public const string ExportFromSharePoint = "Export from SharePoint";
        public const string ImportToSharePoint = "Import to SharePoint";
        public const string ImportExcelToSharePoint = "Import Excel to SharePoint";
        public const string ImportMetadataExcelToSharePoint = "Import with Metadata in Excel to SharePoint";
        public const string BoxToSharePoint = "Box to SharePoint";
        public const string DropboxToSharePoint = "Dropbox to SharePoint";
        public const string OneDriveToSharePoint = "OneDrive to SharePoint";

        /// <summary>
        /// The OneDrive REST address of the signed-in account's drive (its owner is read from it): the
        /// app setting "OneDriveApiBaseUrl" (Graph's v1.0 address), else Graph's stand-in on this machine.
        /// </summary>
        public static string GetOneDriveOwnerInfoUrl =>
            (System.Configuration.ConfigurationManager.AppSettings["OneDriveApiBaseUrl"] is string url && url.Trim().Length > 0 ? url.Trim() : "http://127.0.0.1:7800/v1.0").TrimEnd('/') + "/me/drive";

        /// <summary>What a screen tells when a migration was saved as a scheduled job, or could not be.</summary>
        public const string MigrationScheduledMessage = "The migration has been scheduled.";
        public const string MigrationScheduleFailedMessage = "The migration could not be scheduled.";

        /// <summary>The file system explorer's root (the drives), as its ActiveParent names it.</summary>
        public const string MyComputer = "My Computer";

        /// <summary>The Slack explorers keep each workspace's channel list in a local JSON cache (refreshed on demand) instead of reading it on every load; off unless turned on.</summary>
        public static bool IsSlackCachLoggingEnabled { get; set; }
        public static readonly string SlackCacheFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Cyrenex", "SlackCache");

        // The users and groups mapping step: its default rows (every unresolved user or group, and a Slack
        // user's chat with itself), the type name of a SharePoint group, and the suffix of the key Slack file
        // imports save their mappings under.
        public const string UnresolvedUser = "All Unresolved Users";
        public const string UnresolvedGroup = "All Unresolved Groups";
        public const string SelfChatUser = "Self Chat User";
        public const string SharePointGroup = "SharePointGroup";
        public const string CyrenexSlackToTeams = "CyrenexSlackToTeams";

        /// <summary>The permission levels of a SharePoint site the Teams permission mapping step maps from.</summary>
        public static readonly List<SKPermission> SourcePermissions = new List<SKPermission>
        {
            new SKPermission { Name = "Full Control", Description = "Has full control." },
            new SKPermission { Name = "Design", Description = "Can view, add, update, delete, approve, and customize." },
            new SKPermission { Name = "Edit", Description = "Can add, edit and delete lists; can view, add, update and delete list items and documents." },
            new SKPermission { Name = "Contribute", Description = "Can view, add, update, and delete list items and documents." },
            new SKPermission { Name = "Read", Description = "Can view pages and list items and download documents." }
        };

        /// <summary>The roles of a team the Teams permission mapping step maps to.</summary>
        public static readonly List<SKPermission> DestinationPermissions = new List<SKPermission>
        {
            new SKPermission { Name = "Owner", Description = "Manages the team, its members and its settings." },
            new SKPermission { Name = "Member", Description = "Takes part in the team's channels and files." }
        };

        /// <summary>Folder of the Security Manager's saved data-grid views, one JSON file a grid.</summary>
        public static readonly string SecurityManagerStore = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Cyrenex", "SecurityManager");
        public static readonly string ShareLinksGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "ShareLinksGridViews.json");
        public static readonly string AuditReportsGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "AuditReportsGridViews.json");
        public static readonly string CheckPermssionsGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "CheckPermissionsGridViews.json");
        public static readonly string ExternalUsersGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "ExternalUsersGridViews.json");
        public static readonly string AdministratorsGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "AdministratorsGridViews.json");
        public static readonly string DeadAccountsGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "DeadAccountsGridViews.json");
        public static readonly string UserManagementGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "UserManagementGridViews.json");
        public static readonly string ManageGroupsGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "ManageGroupsGridViews.json");
        public static readonly string AccessRequestsGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "AccessRequestsGridViews.json");
        public static readonly string PermissionsLevelsGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "PermissionsLevelsGridViews.json");
        public static readonly string UniquePermissionsGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "UniquePermissionsGridViews.json");
        public static readonly string ExternalUserPermissionsGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "ExternalUserPermissionsGridViews.json");
        public static readonly string UserMembershipsGridViewFilePath = System.IO.Path.Combine(SecurityManagerStore, "UserMembershipsGridViews.json");

        /// <summary>The version of the running program: its assemblies share one version.</summary>
        public static readonly System.Version CurrentVersion = typeof(SKConstant).Assembly.GetName().Version;

        /// <summary>Sender of the program's mails (feedback, reports, alerts) and the teams that receive feedback and reports.
        /// The mail server is not rebuilt: these are mailboxes of the stand-in on this machine.</summary>
        public const string cyrenexMigratorAlias = "migrator@localhost";
        public const string cyrenexSupportAlias = "support@localhost";
        public const string cyrenexSalesAlias = "sales@localhost";

        /// <summary>
        /// Governance: whether the data-collection jobs and user preferences are kept in the Azure table
        /// storage (GovernanceTableStorageConnectionString) rather than the local SQLite store; the
        /// folder of the local store (empty: the program's own folder under AppData); whether the
        /// governance home asks for the storage settings when it opens.
        /// </summary>
        public static bool IsLogAnalytics { get; set; }
        public static string GovernanceStoragePath { get; set; } = string.Empty;
        public static bool ShowGovernanceSettingsPopup { get; set; }
        /// <summary>The table storage governance uses when IsLogAnalytics is set: a setting that points at this machine.</summary>
        public static string GovernanceTableStorageConnectionString { get; set; } = "UseDevelopmentStorage=true";

        /// <summary>Title of a master job's tab on the scheduling screen; {0} is the master job's id.</summary>
        public const string ScheduledMasterJobTabName = "Master Job {0}";

        /// <summary>
        /// The packages a licence may list, each with the module it unlocks. The licence server is
        /// not rebuilt, so each id is the name of its module as the gate checking it names it: the
        /// shell's menu, the Migration, Teams and Slack homes' entries, the modules scheduled jobs are
        /// saved with (the scheduler's gate) and the governance scheduler's GovernanceStateless.
        /// </summary>
        public static readonly List<LicensePackage> Packages = new List<LicensePackage>
        {
            new LicensePackage { Id = nameof(MigrationModule.User), Module = MigrationModule.User },
            new LicensePackage { Id = nameof(MigrationModule.SecurityManager), Module = MigrationModule.SecurityManager },
            new LicensePackage { Id = nameof(MigrationModule.Governance), Module = MigrationModule.Governance },
            new LicensePackage { Id = nameof(MigrationModule.Turbo), Module = MigrationModule.Turbo },
            new LicensePackage { Id = nameof(MigrationModule.SiteObjects), Module = MigrationModule.SiteObjects },
            new LicensePackage { Id = nameof(MigrationModule.ContentMigration), Module = MigrationModule.ContentMigration },
            new LicensePackage { Id = nameof(MigrationModule.MetadataBulkEdit), Module = MigrationModule.MetadataBulkEdit },
            new LicensePackage { Id = nameof(MigrationModule.Export), Module = MigrationModule.Export },
            new LicensePackage { Id = nameof(MigrationModule.Import), Module = MigrationModule.Import },
            new LicensePackage { Id = nameof(MigrationModule.ImportMetadataInExcel), Module = MigrationModule.ImportMetadataInExcel },
            new LicensePackage { Id = nameof(MigrationModule.ImportFromExcel), Module = MigrationModule.ImportFromExcel },
            new LicensePackage { Id = nameof(MigrationModule.GSuite), Module = MigrationModule.GSuite },
            new LicensePackage { Id = nameof(MigrationModule.Dropbox), Module = MigrationModule.Dropbox },
            new LicensePackage { Id = nameof(MigrationModule.OneDrive), Module = MigrationModule.OneDrive },
            new LicensePackage { Id = nameof(MigrationModule.Box), Module = MigrationModule.Box },
            new LicensePackage { Id = nameof(MigrationModule.Alfresco), Module = MigrationModule.Alfresco },
            new LicensePackage { Id = nameof(MigrationModule.SPToTeams), Module = MigrationModule.SPToTeams },
            new LicensePackage { Id = nameof(MigrationModule.TeamsToTeams), Module = MigrationModule.TeamsToTeams },
            new LicensePackage { Id = nameof(MigrationModule.SlackToTeams), Module = MigrationModule.SlackToTeams },
            new LicensePackage { Id = nameof(MigrationModule.SlackUserMessages), Module = MigrationModule.SlackUserMessages },
            new LicensePackage { Id = nameof(MigrationModule.SlackPrivateChannels), Module = MigrationModule.SlackPrivateChannels },
            new LicensePackage { Id = nameof(MigrationModule.ExportToFileSystem), Module = MigrationModule.ExportToFileSystem },
            new LicensePackage { Id = nameof(MigrationModule.TeamsToTeamsContent), Module = MigrationModule.TeamsToTeamsContent },
            new LicensePackage { Id = nameof(MigrationModule.FileSystemToTeams), Module = MigrationModule.FileSystemToTeams },
            new LicensePackage { Id = nameof(MigrationModule.FileSystemToTeamsContent), Module = MigrationModule.FileSystemToTeamsContent },
            new LicensePackage { Id = nameof(MigrationModule.SlackToTeamsContent), Module = MigrationModule.SlackToTeamsContent },
            new LicensePackage { Id = nameof(MigrationModule.GovernanceStateless), Module = MigrationModule.GovernanceStateless }
        };
    }
}
