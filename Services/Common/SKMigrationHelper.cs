/*
 * Fills the report rows (TransferredItem) the migrators produce and holds the URL and naming
 * helpers they share. CreateItemDetails makes a row that starts as a successful entry with no
 * action, and the Item...Initializer methods then set its final status, action and details.
 * AddNoWarningLogForMigrationReport reads the rows the run has collected to decide whether to add
 * one of its own. The only state is the run's MigrationConfigPackage and a random generator shared
 * by all instances.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Common
{
    /// <summary>Report-row and URL helper shared by the migrators.</summary>
    public partial class SKMigrationHelper : ISKMigrationHelper
    {
        /// <summary>
        /// Holds 62 letters and digits, each drawn with equal chance by RandomString.
        /// </summary>
        private const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        /// <summary>
        /// RandomString locks on this shared generator because Random is not safe to call from
        /// several threads at once.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>Name endings SharePoint keeps for the support folders of saved web pages.</summary>
        private static readonly string[] ReservedEndFragments =
        {
            "_files", "_file", "-Dateien", "_fichiers", "_bestanden", "_archivos", "-filer", "_tiedostot", "_pliki", "_soubory",
            "_elemei", "_ficheiros", "_arquivos", "_dosyalar", "_datoteke", "_fitxers", "_failid", "_fails", "_bylos", "_fajlovi", "_fitxategiak"
        };

        /// <summary>Extensions an on-premises farm blocks by default.</summary>
        private static readonly string[] BlockedExtensions = { ".ashx", ".asmx", ".json", ".soap", ".svc", ".xamlx" };

        /// <summary>The run this helper serves (its report); none when made outside a run's scope.</summary>
        private readonly MigrationConfigPackage _migrationConfig;

        /// <summary>
        /// Without a MigrationConfigPackage, AddNoWarningLogForMigrationReport does nothing.
        /// </summary>
        public SKMigrationHelper()
        {
        }

        public SKMigrationHelper(MigrationConfigPackage migrationConfig)
        {
            _migrationConfig = migrationConfig;
        }

        public void AddNoWarningLogForMigrationReport(string sourceSiteUrl, string destinationSiteUrl, string name, SharePointSiteObject siteObject, ActionType actionType)
        {
            var report = _migrationConfig?.Report;
            if (report == null)
                return;
            // Rows with no SessionId count along with the rows of this report, so a warning or
            // failure in either kind suppresses the extra row.
            bool flagged = _migrationConfig.ReportItems.Any(r => (r.SessionId == null || r.SessionId == report.Id)
                && (r.Status == ItemMigrationStatus.Warning || r.Status == ItemMigrationStatus.Failed));
            if (flagged)
                return;
            // Any action type other than PostCheck is described as a pre-migration check.
            string check = actionType == ActionType.PostCheck ? "post-migration check" : "pre-migration check";
            var item = CreateItemDetails(name, siteObject.ToString(), siteObject, _migrationConfig, sourceSiteUrl, destinationSiteUrl);
            item.SPObject = siteObject;
            item.Type = siteObject.ToString();
            item.SourceSiteUrl = sourceSiteUrl;
            item.DestinationSiteUrl = destinationSiteUrl;
            item.Date = DateTime.Now;
            item.Details = $"No warnings found in the {check} of '{name}'";
            // The row enters the report through the run's notification, the same way as the rows
            // of migrated items.
            _migrationConfig.NotifyItemTransferred(item);
        }

        /// <summary>Nothing held: callers dispose helpers they get from the run's factory.</summary>
        public void Dispose()
        {
        }

        public TransferredItem CreateItemDetails(string title, string objectType, SharePointSiteObject siteObject, MigrationConfigPackage migrationConfig,
            string sourceSiteUrl, string destinationSiteUrl, Guid? sourceObjectId = null, Guid? destinationObjectId = null,
            string sourceObjectPath = null, string destinationObjectPath = null, string sourceItemId = null, string destinationWebId = null)
        {
            // The source id prefers the sourceItemId text, else a non-empty Guid in "d" form (36
            // characters with hyphens); Guid.Empty counts as absent and gives null. Each path
            // falls back to its site URL. The row stays at NONE/Success with empty details until
            // an initializer sets its outcome.
            return new TransferredItem
            {
                Title = title,
                Type = objectType,
                SPObject = siteObject,
                SourceObjectId = !string.IsNullOrEmpty(sourceItemId) ? sourceItemId : sourceObjectId.HasValue && sourceObjectId.Value != Guid.Empty ? sourceObjectId.Value.ToString("d") : null,
                SourcePath = !string.IsNullOrEmpty(sourceObjectPath) ? sourceObjectPath : sourceSiteUrl,
                DestinationPath = !string.IsNullOrEmpty(destinationObjectPath) ? destinationObjectPath : destinationSiteUrl,
                DestinationListId = destinationObjectId.HasValue && destinationObjectId.Value != Guid.Empty ? destinationObjectId.Value.ToString("d") : null,
                Action = MigrateAction.NONE,
                Status = ItemMigrationStatus.Success,
                Details = string.Empty
            };
        }

        public void ModifyItemDetails(TransferredItem item, MigrateAction action, ItemMigrationStatus status, string details)
        {
            // A null row is ignored here and in every initializer below, so callers may pass a row
            // that was never created.
            if (item == null)
                return;
            item.Action = action;
            item.Status = status;
            item.Details = details;
        }

        public void ItemSuccessInitializer(TransferredItem item, string details = null)
        {
            if (item == null)
                return;
            // An action set earlier is kept. Only a row still at NONE becomes ADD.
            if (item.Action == MigrateAction.NONE)
                item.Action = MigrateAction.ADD;
            item.Status = ItemMigrationStatus.Success;
            // Null details give the default text, but an empty string is kept as given.
            item.Details = details ?? $"'{item.Title}' migrated successfully";
        }

        public void ItemWarningInitializer(TransferredItem item, string details)
        {
            if (item == null)
                return;
            item.Status = ItemMigrationStatus.Warning;
            item.Details = details;
        }

        public void ItemErrorStatusInitializer(TransferredItem item, string details)
        {
            if (item == null)
                return;
            item.Status = ItemMigrationStatus.Failed;
            item.Details = details;
        }

        public void ItemSkipInitializer(string name, SharePointSiteObject siteObject, string location, TransferredItem item)
        {
            if (item == null)
                return;
            item.Action = MigrateAction.Skip;
            item.Status = ItemMigrationStatus.Skipped;
            // The kind comes from SKConstant.SiteObjectTypes and falls back to the enum name. For
            // example: "<kind> 'Docs' already exists in '/sites/a', so it is skipped".
            string kind = SKConstant.SiteObjectTypes.TryGetValue(siteObject, out var label) ? label : siteObject.ToString();
            item.Details = $"{kind} '{name}' already exists in '{location}', so it is skipped";
        }

        public void ItemAbortStatusInitializer(TransferredItem item)
        {
            if (item == null)
                return;
            item.Status = ItemMigrationStatus.Cancelled;
            item.Details = "Migration cancelled by the user";
        }

        public string GetEnumDescription(Enum value)
        {
            if (value == null)
                return string.Empty;
            // A flags combination prints as "A, B", which matches no field, so that text is
            // returned. A field without a Description also gives its own name.
            FieldInfo field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? value.ToString();
        }

        public string GetUniqueName(string prefix, string siteUrl, string objectId)
        {
            // Parts are trimmed and lower-cased with invariant rules, and null counts as empty: ("
            // Lib ", "Site", null) gives "lib|site|".
            return string.Join("|", new[] { prefix, siteUrl, objectId }.Select(p => (p ?? string.Empty).Trim().ToLowerInvariant()));
        }

        public string RandomString(int length)
        {
            // A length of 0 gives an empty string. A negative length makes the StringBuilder
            // constructor throw.
            var builder = new StringBuilder(length);
            lock (Random)
                for (int i = 0; i < length; i++)
                    builder.Append(Chars[Random.Next(Chars.Length)]);
            return builder.ToString();
        }

        public string UrlCombine(string url, string relativeUrl) => SKHelper.UrlCombine(url, relativeUrl);

        public string GetAbsoultePathFromUrl(string url, DecodeType decodeType) => SKHelper.GetAbsoultePathFromUrl(url, decodeType);

        public string ReplaceFolderEndFragmentsAndBlockedTypes(string url, SharePointVersion spVersion)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            // Online versions (SPO, NoCoOnline, Azure) get only the trailing-character trim below.
            // The fragment and extension rules apply to every other version.
            bool online = spVersion == SharePointVersion.SPO || spVersion == SharePointVersion.NoCoOnline || spVersion == SharePointVersion.Azure;
            var segments = url.Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                string segment = segments[i];
                // The scheme and host of an absolute URL are left as they are.
                if (segment.Length == 0 || (i == 0 && segment.EndsWith(":")) || (i == 2 && url.Contains("://")))
                    continue;
                // Trailing periods and spaces are removed in every version: "Report." becomes
                // "Report", and a segment of only periods becomes "_".
                segment = segment.TrimEnd('.', ' ');
                if (segment.Length == 0)
                    segment = "_";
                if (!online)
                {
                    // "Page_files" becomes "Page_files_", which no longer ends in a reserved
                    // fragment.
                    if (ReservedEndFragments.Any(f => segment.EndsWith(f, StringComparison.OrdinalIgnoreCase)))
                        segment += "_";
                    // Only the last segment is treated as a file name. "handler.ashx" becomes
                    // "handler_ashx": the last period turns into an underscore.
                    if (i == segments.Length - 1 && BlockedExtensions.Any(e => segment.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                        segment = segment.Substring(0, segment.LastIndexOf('.')) + "_" + segment.Substring(segment.LastIndexOf('.') + 1);
                }
                segments[i] = segment;
            }
            return string.Join("/", segments);
        }
    }
}
