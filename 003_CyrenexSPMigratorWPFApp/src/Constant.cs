namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// Fixed values of the program.
    /// </summary>
    public class Constant
    {
        /// <summary>The browser sign-in dialog's title (Dialogs/BrowserLoginDialogViewModel).</summary>
        public const string BrowserAuthTitle = "Sign in";

        // Connection strings of the database sign-in (Controls/DBServerLogin): {0} is the server
        // the user chose, then (for the tables of one database) {1} the database; the user name and
        // password follow. Local signs in with the Windows account; the others with a SQL login.
        public const string LocalDatabaseConnString = "Data Source={0};Initial Catalog=master;Integrated Security=True";
        public const string LocalTablesConnString = "Data Source={0};Initial Catalog={1};Integrated Security=True";
        public const string ServerDatabaseConnString = "Data Source={0};Initial Catalog=master;User ID={1};Password={2}";
        public const string ServerTablesConnString = "Data Source={0};Initial Catalog={1};User ID={2};Password={3}";
        public const string AzureDatabaseConnectionString = "Server=tcp:{0},1433;Initial Catalog=master;User ID={1};Password={2};Encrypt=True";
        public const string AzureTableConnectionString = "Server=tcp:{0},1433;Initial Catalog={1};User ID={2};Password={3};Encrypt=True";

        /// <summary>
        /// The Access Analyzer program the menu starts: its exe ships beside this one.
        /// </summary>
        public const string MigratorExeName = "Cyrenex.AccessAnalyzer.exe";

        /// <summary>
        /// Name of the first entry of a column chooser, which shows or hides every column.
        /// </summary>
        public const string SelectAll = "Select All";

        /// <summary>Where the Edge WebView2 runtime's installer is downloaded from (app setting "WebView2URI"; none: no link is offered).</summary>
        public static System.Uri WebView2URI => System.Uri.TryCreate(System.Configuration.ConfigurationManager.AppSettings["WebView2URI"], System.UriKind.Absolute, out var uri) ? uri : null;

        /// <summary>
        /// Folder, under the user's temp folder, that a downloaded installer of a new version is saved in.
        /// </summary>
        public const string StoragePath = "SPMigratorUpdates";

        /// <summary>
        /// Default text of a confirmation dialog's link.
        /// </summary>
        public const string DownloadNow = "Download Now";

        // Titles and buttons of the migration screens' dialogs.
        public const string Warning = "Warning";
        public const string Error = "Error";

        /// <summary>Tooltip of the site copy option that keeps the items' own permissions.</summary>
        public const string PreserveItemUniquePermissionsTooltipMsg = "Items and folders that have their own permissions keep them at the destination; the others inherit from their list.";
        public const string Info = "Information";
        public const string Ok = "OK";
        public const string Continue = "CONTINUE";
        public const string ProceedAnyway = "PROCEED ANYWAY";
        public const string CopyAndReplaceWarningMsg = "The source and the destination are the same and the existing items will be replaced. Do you want to proceed?";
        public const string ScheduleWarningMsg = "A connection signed in with SharePoint app-only cannot be used for scheduled migrations";
        public const string FetchingRequiredData = "Fetching required data...";

        // Names the migration screens give a side without a SharePoint connection (tab headers, report rows).
        public const string Source = "Source";
        public const string Target = "Target";
        public const string FileSystem = "File System";
        public const string MyComputer = "My Computer";
        public const string Excel = "Excel";
        public const string Box = "Box";
        public const string DropBox = "Dropbox";
        public const string OneDrive = "OneDrive";
        public const string Import = "Import";
        public const string Export = "Export";
        /// <summary>Default file name of an exported term store.</summary>
        public const string ManagedMetaData = "ManagedMetaData";
        /// <summary>Name of the sheet an exported table is written to.</summary>
        public const string ExcelSheetName = "Sheet1";
        /// <summary>The file system explorer's type of a folder entry.</summary>
        public const string FileFolder = "File Folder";

        /// <summary>
        /// The program's mails.
        /// </summary>
        public static class Email
        {
            /// <summary>
            /// Subjects of the mails sent to the product's team.
            /// </summary>
            public static class Subject
            {
                public const string Feedback = "SPMigrator Feedback";
                public const string SendReport = "SPMigrator Issue Report";
            }
        }

        // The Slack wizards' messages: a Slack account that is not a workspace admin, the shared
        // token the licensed web API refused, and the chat members who have not authorized their
        // accounts on the product's authorization site (its address is the app setting "ASTRSite").
        public const string InvalidAdminConnection = "Invalid Connection";
        public const string SlackSharedTokenTitle = "Slack Token";
        public const string SlackSharedTokenError = "The Slack token for private channels could not be generated: the licensed service refused the request. Please check your licence.";
        public const string ASTRWarningHeader = "Authorization Required";
        public const string SlackDMNavigateToSiteError = "None of the selected users has authorized their account for chat migration. Ask them to authorize it on the authorization site.";
        public const string SlackDMNonLicenseError = "Some selected users have not authorized their account for chat migration.";

        /// <summary>The authorization site Slack and Microsoft 365 users sign in on (app setting "ASTRSite"; this machine by default).</summary>
        public static string ASTRSite => System.Configuration.ConfigurationManager.AppSettings["ASTRSite"] ?? "http://127.0.0.1/";
    }
}
