/*
 * Builds PowerShell script text for PowerShell mode; nothing runs here, and the caller gets the
 * script as a string. Every Generate method follows the same order. Header imports the module, and
 * AppendSignIn defines $sourceCredential and/or $destinationCredential. AppendJson stores each
 * input as a JSON string variable, and the last lines call the module's cmdlet with those
 * variables. The content and export scripts sign in to the source, and the content and import
 * scripts to the destination. Site URLs come from the run's connections unless a destination list
 * supplies its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Newtonsoft.Json;

namespace Cyrenex.SPMigrator.Services.Common
{
    /// <summary>
    /// Writes the PowerShell scripts of PowerShell mode. A script imports the migrator's PowerShell
    /// module, signs in to the destination (and to a SharePoint source), and hands the cmdlet what
    /// the dialog prepared as JSON: the items picked and the options, exactly as the program would
    /// run them. A password put in the script is encrypted with the current Windows user's key
    /// (what ConvertFrom-SecureString writes), so only that user on that machine can run it.
    /// </summary>
    public class SKScriptGenerator : ISKScriptGenerator
    {
        /// <summary>
        /// Used both in the header text and in the Import-Module line, so it must match the
        /// installed module's name.
        /// </summary>
        public const string ModuleName = "Cyrenex.SPMigrator.PowerShell";

        private readonly MigrationConfigPackage _migrationConfig;

        public SKScriptGenerator(MigrationConfigPackage migrationConfig)
        {
            _migrationConfig = migrationConfig;
        }

        public string GenerateContentMigrationScript(List<string> sourceItemIds, ContentMigrationTemplateMessage options, string sourceListId, string destinationListId, string destinationFolderUrl, string viewName, bool includePassword)
        {
            var script = Header("Copies the items of a SharePoint list into a list of the destination site.");
            // Both sides sign in here, so the cmdlet call below can pass both credential
            // variables.
            AppendSignIn(script, "source", _migrationConfig?.SourceConnection, includePassword);
            AppendSignIn(script, "destination", _migrationConfig?.DestinationConnection, includePassword);
            // A null id list is written as an empty JSON array rather than null, so $itemIds
            // always holds an array.
            AppendJson(script, "itemIds", sourceItemIds ?? new List<string>());
            AppendJson(script, "options", options);
            // Every line but the last ends with a backtick, PowerShell's line continuation, so the
            // three lines form one command. The backtick works only as the last character of its
            // line, which AppendLine keeps.
            script.AppendLine($"Start-ContentMigration -SourceSiteUrl {Quote(_migrationConfig?.SourceConnection?.SiteUrl)} -SourceListId {Quote(sourceListId)} -ViewName {Quote(viewName)} `");
            script.AppendLine($"    -DestinationSiteUrl {Quote(_migrationConfig?.DestinationConnection?.SiteUrl)} -DestinationListId {Quote(destinationListId)} -DestinationFolderUrl {Quote(destinationFolderUrl)} `");
            script.AppendLine("    -ItemIds $itemIds -Options $options -SourceCredential $sourceCredential -DestinationCredential $destinationCredential");
            return script.ToString();
        }

        /// <summary>
        /// Only the source signs in. The target is the local path options.Target, quoted as empty
        /// text when options is null.
        /// </summary>
        public string GenerateExportScript(List<Resource> resources, List<string> sourceItemIds, string sourceFolderUrl, SKModels.Migration.ExportOptions options, bool includePassword)
        {
            var script = Header("Exports SharePoint content to a folder of the file system.");
            AppendSignIn(script, "source", _migrationConfig?.SourceConnection, includePassword);
            AppendJson(script, "resources", resources ?? new List<Resource>());
            AppendJson(script, "itemIds", sourceItemIds ?? new List<string>());
            AppendJson(script, "options", options);
            script.AppendLine($"Start-Export -SourceSiteUrl {Quote(_migrationConfig?.SourceConnection?.SiteUrl)} -SourceFolderUrl {Quote(sourceFolderUrl)} -DestinationPath {Quote(options?.Target)} `");
            script.AppendLine("    -Resources $resources -ItemIds $itemIds -Options $options -SourceCredential $sourceCredential");
            return script.ToString();
        }

        public string GenerateExcelImportScript(string filePath, Resource destinationList, ImportExcelOptionsMessage options, bool includePassword)
        {
            var script = Header("Imports the rows of a spreadsheet as items of a list of the destination site.");
            AppendSignIn(script, "destination", _migrationConfig?.DestinationConnection, includePassword);
            AppendJson(script, "options", options);
            // The list's own site URL is used when set, else the destination connection's.
            script.AppendLine($"Start-ExcelImport -FilePath {Quote(filePath)} -DestinationSiteUrl {Quote(destinationList?.SiteUrl ?? _migrationConfig?.DestinationConnection?.SiteUrl)} -DestinationListId {Quote(destinationList?.ID)} `");
            script.AppendLine("    -Options $options -DestinationCredential $destinationCredential");
            return script.ToString();
        }

        public string GenerateGoogleDriveImportScript(IEnumerable<object> items, Resource destinationList, string destinationFolderUrl, ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword)
            => ImportScript("GoogleDrive", "Google Drive", items, destinationList, destinationFolderUrl, copyOptions, options, includePassword);

        public string GenerateDropBoxImportScript(IEnumerable<object> items, Resource destinationList, string destinationFolderUrl, ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword)
            => ImportScript("Dropbox", "Dropbox", items, destinationList, destinationFolderUrl, copyOptions, options, includePassword);

        public string GenerateBoxImportScript(IEnumerable<object> items, Resource destinationList, string destinationFolderUrl, ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword)
            => ImportScript("Box", "Box", items, destinationList, destinationFolderUrl, copyOptions, options, includePassword);

        public string GenerateOneDriveImportScript(IEnumerable<object> items, Resource destinationList, string destinationFolderUrl, ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword)
            => ImportScript("OneDrive", "OneDrive", items, destinationList, destinationFolderUrl, copyOptions, options, includePassword);

        public string GenerateFileSystemImportScript(IEnumerable<object> items, Resource destinationList, string destinationFolderUrl, ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword)
            => ImportScript("FileSystem", "the file system", items, destinationList, destinationFolderUrl, copyOptions, options, includePassword);

        /// <summary>An import of the items picked in a cloud or file system explorer (the source's own sign-in happens in the module).</summary>
        private string ImportScript(string source, string sourceTitle, IEnumerable<object> items, Resource destinationList, string destinationFolderUrl,
            ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword)
        {
            // Only the destination credential is written; the source's sign-in happens in the
            // module.
            var script = Header($"Imports the items picked in {sourceTitle} into a list of the destination site.");
            AppendSignIn(script, "destination", _migrationConfig?.DestinationConnection, includePassword);
            AppendJson(script, "items", (items ?? Enumerable.Empty<object>()).ToList());
            AppendJson(script, "copyOptions", copyOptions);
            AppendJson(script, "options", options);
            // -Source is written unquoted. PowerShell reads it as a string argument because each
            // name the import methods pass is a single word without spaces or quotes.
            script.AppendLine($"Start-Import -Source {source} -DestinationSiteUrl {Quote(destinationList?.SiteUrl ?? _migrationConfig?.DestinationConnection?.SiteUrl)} -DestinationListId {Quote(destinationList?.ID)} -DestinationFolderUrl {Quote(destinationFolderUrl)} `");
            script.AppendLine("    -Items $items -CopyOptions $copyOptions -Options $options -DestinationCredential $destinationCredential");
            return script.ToString();
        }

        private static StringBuilder Header(string purpose)
        {
            var script = new StringBuilder();
            script.AppendLine($"# {purpose}");
            // The header stamps the local time at which the script was written.
            script.AppendLine($"# Written {DateTime.Now:yyyy-MM-dd HH:mm}. Run it in Windows PowerShell where the {ModuleName} module is installed.");
            script.AppendLine($"Import-Module {ModuleName}");
            script.AppendLine();
            return script;
        }

        /// <summary>
        /// $&lt;side&gt;Credential: with includePassword the connection's user and its password (encrypted for
        /// the current Windows user); else the script asks for the password when it runs.
        /// </summary>
        private static void AppendSignIn(StringBuilder script, string side, Connection connection, bool includePassword)
        {
            // A missing user name is written as ''. Quote doubles inner quotes, so O'Brien becomes
            // 'O''Brien' and the generated line stays valid.
            string userName = connection?.Credentials?.UserName ?? string.Empty;
            string password = connection?.Credentials?.DecryptedPassword;
            // The password goes into the script only when asked for and when the connection has
            // one. Otherwise the script prompts at run time, so a script made without
            // includePassword holds no password.
            if (includePassword && !string.IsNullOrEmpty(password))
            {
                // With no -Key, ConvertTo-SecureString unprotects this text with the DPAPI key of
                // the user running the script, the counterpart of EncryptForCurrentUser. Run by
                // another user, this line fails.
                script.AppendLine($"${side}Password = ConvertTo-SecureString {Quote(EncryptForCurrentUser(password))}");
                script.AppendLine($"${side}Credential = New-Object System.Management.Automation.PSCredential({Quote(userName)}, ${side}Password)");
            }
            else
            {
                // Get-Credential opens a prompt with the user name filled in, and the message
                // names the side and its site URL.
                script.AppendLine($"${side}Credential = Get-Credential -UserName {Quote(userName)} -Message {Quote($"Sign in to the {side} site {connection?.SiteUrl}")}");
            }
        }

        private static void AppendJson(StringBuilder script, string name, object value)
        {
            // A here-string keeps the JSON as it is (no escaping); it ends at a line starting with '@.
            script.AppendLine($"${name} = @'");
            // The here-string is single-quoted, so a '$' in the JSON stays literal and the
            // variable holds JSON text, not objects. Indented output ends with the closing brace,
            // so the "'@" line below closes the here-string.
            script.AppendLine(JsonConvert.SerializeObject(value, Formatting.Indented));
            script.AppendLine("'@");
        }

        /// <summary>The text as a single-quoted PowerShell string (a quote inside is doubled).</summary>
        public static string Quote(string text) => "'" + (text ?? string.Empty).Replace("'", "''") + "'";

        /// <summary>
        /// What ConvertFrom-SecureString writes for the password: its UTF-16 text protected with the
        /// current user's DPAPI key, in hexadecimal.
        /// </summary>
        public static string EncryptForCurrentUser(string password)
        {
            // No extra entropy is passed, so the current user's DPAPI key alone unprotects the
            // bytes.
            var protectedBytes = ProtectedData.Protect(Encoding.Unicode.GetBytes(password), null, DataProtectionScope.CurrentUser);
            // Each byte becomes two lowercase hex digits, so 0x0A becomes "0a" and the text is
            // twice the length of the protected bytes.
            return string.Concat(protectedBytes.Select(b => b.ToString("x2")));
        }

        public void Dispose()
        {
        }
    }
}
