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
        DocumentLibrary = Library, // the name the explorers and the CAML designer give a library node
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
        TeamsChatsContents,
        // Migration screens: a site collection, a plain list item, and the files and folders of a
        // local file system an import reads.
        SiteCollection,
        ListItem,
        FileSystemFile,
        FileSystemFolder,
        // A SharePoint library scheduled into a team (its TeamLibraryItem is the job's source item).
        TeamLibraryItem,
        // The Security Manager's site tree and lists: a farm's web application (the same node as
        // SPWebApplication), a tenant's root, a Microsoft 365 group site, the root of a tree, site
        // collections shown as several webs or as a table, a node carrying a load error (a None node); list-like
        // objects whose address is their site's, and objects below a list.
        TenantRoot,
        Root,
        MultipleWeb,
        TabularSite,
        Item,
        ListFolder,
        FolderObject,
        ListObject,
        GenericList,
        GenericListItem,
        PublishingPages,
        DefaultPageObject,
        // The site item and workflow explorers: site users and groups (a Microsoft 365 group among
        // them), a farm's or tenant's accounts, permission levels and workflows, under the names
        // the migration screen gives them as well.
        SPUsers,
        Users = SPUsers,
        SPGroups,
        PermissionGroups = SPGroups,
        SPModernGroup,
        SPFarmAccounts,
        SPTenantAccounts,
        SPPermissions,
        Permissions = SPPermissions,
        WorkFlow,
        Workflows = WorkFlow,
        // The properties dialog's object kinds: sub webs, site columns (its users, workflows and permission
        // levels are the explorers' objects: aliases below).
        SubWeb,
        SubSite,
        SPField,
        // The site column, content type and managed metadata explorers' objects: site columns, content
        // types, the term store and its groups, term sets and terms (the migration screen names the
        // explorers' nodes MetaData*, its reports ManagedMetaData*).
        SiteColums, ContentType, ContentTypes, ManagedMetaData, ManagedMetaDataGroup, ManagedMetaDataTermSet, ManagedMetaDataTerm,
        MetaDataTermGroup, MetaDataTermSet, MetaDataTerm, TermGroup, TermSet, Term,
        // The Security Manager's object kinds (what a site's objects are counted and searched by).
        Lists, ListItems, WebParts, SitePages, StorageEntitiesInList, StorageEntitiesInWeb, WebPartsInList, WebPartsInWeb,
        // The migration screen's resource explorer nodes: a farm's managed paths and content databases, app webs,
        // personal (My) sites and their host, group sites, a site collection's root and parent webs, a site's
        // information row, a content library and the term store's session group.
        AppWeb, ContentDatabase, ContentLibrary, GroupSite, ModernGroupSite, ManagedPath, MySite, PersonalSite, ParentWeb, RootWeb, SiteInfo, TaxonomySessionGroup,
        // The scheduled run's report rows: the run as a whole (a failure of the whole run), pages and wiki pages and
        // folders addressed by their server-relative URL (counted as items), and the users-and-permissions row (not counted).
        Migration, Page, WikiPage, ServerRelativeFolder, UsersAndPermissions,
        // What a file system explorer's drop carries: items dragged from the local file system.
        FileSystem,
        // A SharePoint group, as a user or group mapping row's type.
        SharePointGroup,
        // A directory (AD) security group, as a member of a site.
        ADGroup,
        // Lists scheduled into a team's site contents (a SharePoint to Teams job whose template names the lists).
        SiteContent,
        // A report row for a folder (and what lies below it) left out because it is nested deeper than the
        // destination allows; it does not advance the migration's progress.
        Folder_Depth_Exceeded,
        // The content migration, import, export and inventory screens' objects: a list exported to a database, drive and library items, cloud items (Box, Dropbox, OneDrive), file system drives, and the parts an inventory counts
        Sql,
        DocumentDriveItem,
        DocumentLibraryItem,
        WorkflowList,
        CalendarList,
        Import,
        InfoPath,
        ViewElementOrContentTypeLink,
        Box,
        BoxFile,
        BoxFolder,
        DropboxFile,
        DropboxFolder,
        DropboxSite,
        OneDrive,
        CD_ROM_Drive,
        LocalDisk,
        MappedDrive,
        RemovableDisk,
        ContentRollup,
        DocumentItemPermissions,
        DocumentItems,
        EmailSettings,
        FileFormatters,
        FileItems,
        FileVersions,
        FolderPermissions,
        Inventory,
        InventoryControl,
        InventoryDocumentItems,
        InventoryFileItems,
        InventoryList,
        InventoryListItems,
        InventoryListTemplates,
        InventoryPageItems,
        ListContent,
        ListItemAttachments,
        ListItemPermissions,
        ListItemVersions,
        ListTemplates,
        LookupItems,
        MigrationScheduler,
        PageContentsItems,
        PagePermissions,
        PageVersions,
        SandBoxFiles,
        TaxonomyItems,
        UserInfoItems,
        // A Google Drive import's files and folders.
        GoogleDriveFile,
        GoogleDriveFolder,
        // The Teams to Teams content wizard: a scheduled job moving whole channels or the picked files and
        // folders of a channel; its report's first save (Pipeline, the run being set up) and last (TreeItem).
        TeamsChannelsMigration,
        TeamsContentMigration,
        Pipeline,
        TreeItem,
        // Names of the Security Manager's tree for nodes above (aliases stay last, so no member after them takes their value).
        WebApplication = SPWebApplication,
        Group = O365Group,
        Error = None,
        // The migration screen's names for its groups and permission levels explorers' objects.
        Groups = SPGroups,
        Permission = SPPermissions,
        // The migration screen's names for what its content type, site column and group explorers drop.
        SiteContentType = ContentTypes,
        Column = SiteColums,
        SiteGroup = SPGroups,
        // The migration screen's drop handler and the properties dialog's names for the site item and workflow
        // explorers' objects (the explorers send SPUsers, WorkFlow, SPPermissions).
        User = SPUsers,
        Workflow = WorkFlow,
        PermissionLevel = SPPermissions,
        // The scheduled run's name for a Microsoft 365 group site collection (GROUP#0).
        MicrosoftGroup = O365Group,
        // The grant permissions view's names: an item, a web, an app web, a sub site, a list, a SharePoint
        // group, a directory group and a user.
        ITEM = Item,
        WEB = Web,
        APP = AppWeb,
        SUBSITE = SubSite,
        LIST = List,
        GROUP = SharePointGroup,
        ADGROUP = ADGroup,
        USER = User,
        // The import and export screens' other names.
        LISTITEM = ListItem,
        SPListItem = ListItem,
        SharePointListItem = ListItem,
        DocumentLibraries = Library,
        Folders = Folder,
        LocalFile = FileSystemFile,
        Attachment = ListAttachment,
        // The SharePoint to Teams wizard's scheduled plan: a site migrated as a team.
        GraphTeamsExchange = Team,
        // A report of a list's items written to a spreadsheet (the bulk edit export).
        Excel = 1000,
        // A migration report row (the run's own summary, which moves no progress).
        Report,
        // The Slack and Teams wizards' report rows: online objects that move no progress, a Slack
        // workspace or channel migrated as a team, the run's settings, token and home page steps.
        SharePointOnlineObjects,
        Settings,
        Token,
        Homepage,
        // The private channels wizard's row for the stored user sign-ins it reads.
        USERS_DB,
        Teams = Team,
        SlackTeams = Team,
        TEAMS = Team
    }
}
