/*
 * Locates and updates files on a destination list through the server model reached by a
 * connection, and builds the metadata a migrated file will carry. FileItem is the shared lookup
 * behind check-out, check-in and metadata updates, so a missing file fails the same way in all
 * three. FetchListItemMetaData reads the source properties through SourceProperties and maps them
 * onto destination columns. It then fills default values and adds author and date stamps, with
 * SetValue writing each field and UtcText formatting dates. Only CheckInFile catches its own
 * failures and reports them in its result tuple.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Helper
{
    /// <summary>File operations on a destination library.</summary>
    public partial class SKListFileHelper : SharePointServiceBase, ISKListFileHelper
    {
        public SKListFileHelper(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// An empty siteUrl falls back to the destination list's site. With no destList the list
        /// lookup is skipped and only the site-wide lookup by URL is tried.
        /// </summary>
        private SPListItem FileItem(Connection connection, string siteUrl, string fileUrl, SKListOrLibrary destList)
        {
            var web = Web(connection, string.IsNullOrEmpty(siteUrl) ? destList?.SiteUrl : siteUrl);
            var item = destList != null ? SharePointRequest.List(web, destList).GetItemByUrl(fileUrl) : null;
            // When both lookups give null, the ?? chain throws FileNotFoundException instead of
            // returning null, so callers never test the result for null.
            return item ?? SharePointRequest.ItemAt(web, fileUrl) ?? throw new System.IO.FileNotFoundException($"File Not Found: {fileUrl}");
        }

        /// <summary>
        /// A URL that belongs to no list returns an ItemInfo left at its defaults, so the file
        /// reads as not present.
        /// </summary>
        public Task<ItemInfo> CheckIsImportedItemExists(string url, Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            var info = new ItemInfo();
            var list = web.GetListForUrl(url);
            if (list != null)
            {
                string path = web.ResolvePath(url);
                var item = list.GetItemByUrl(path);
                // The list's root folder has no item of its own, so it counts as existing when the
                // resolved path equals the root folder URL, ignoring case.
                info.IsFileExistsInTarget = item != null || path.Equals(list.RootFolderUrl, StringComparison.OrdinalIgnoreCase);
                info.DestItemID = item?.Id.ToString(CultureInfo.InvariantCulture);
                // ModifiedDate stays null when there is no item or the item holds no Modified
                // value.
                info.ModifiedDate = item != null && item.Values.TryGetValue("Modified", out var modified) ? modified : null;
            }
            return Task.FromResult(info);
        }

        public Task<bool> CheckOutFile(Connection connection, string siteUrl, string fileUrl, SKListOrLibrary destList)
        {
            // Returns the result of the item's CheckOut. A missing file throws from FileItem
            // instead of yielding false.
            return Task.FromResult(FileItem(connection, siteUrl, fileUrl, destList).CheckOut());
        }

        public Task<Tuple<bool, string>> CheckInFile(Connection connection, string siteUrl, string fileUrl, string comment, bool overwrite,
            List<SKListItemFieldInfo> authorInfo, bool isMajorVersion, SKListOrLibrary destList)
        {
            try
            {
                var item = FileItem(connection, siteUrl, fileUrl, destList);
                // Checking in a file that is not checked out gives a failure tuple with a message,
                // not an exception.
                if (item.File == null || !item.File.CheckedOut)
                    return Task.FromResult(Tuple.Create(false, $"The file {fileUrl} is not checked out."));
                // Field values such as the author stamps are written while the file is still
                // checked out, before CheckIn runs.
                item.SetValues(SharePointRequest.ServerValues(item.List, authorInfo));
                // The check-in type is chosen in priority order: isMajorVersion wins, then
                // overwrite, else Minor. For example, isMajorVersion false and overwrite true
                // gives Overwrite.
                item.CheckIn(comment, isMajorVersion ? CheckInType.Major : overwrite ? CheckInType.Overwrite : CheckInType.Minor);
                return Task.FromResult(Tuple.Create(true, string.Empty));
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // The filter lets cancellation through. Any other error, including
                // FileNotFoundException from FileItem, is logged and returned as (false, message).
                Logger?.LogException(ex, $"CheckInFile: While checking in '{fileUrl}', following exception occurred: ");
                return Task.FromResult(Tuple.Create(false, ex.Message));
            }
        }

        public Task<int> UpdateMetaData(SKListOrLibrary destList, string srcSiteUrl, string destSiteUrl, string fileUrl,
            List<SKListItemFieldInfo> fieldValues, string destFileAbsoluteUrl, string srcFileAbsoluteUrl)
        {
            // FileItem is given no connection here. A missing file throws FileNotFoundException
            // instead of returning an id.
            var item = FileItem(null, destSiteUrl, fileUrl, destList);
            item.SetValues(SharePointRequest.ServerValues(item.List, fieldValues));
            return Task.FromResult(item.Id);
        }

        /// <summary>
        /// Reads the source item's properties (from Alfresco for an Alfresco run: the version's
        /// properties when a version is given, else the node's) and fills the metadata: each
        /// mapping gives its destination column the value of its first mapped source column,
        /// the template's default values fill columns left empty, and the author stamps come from
        /// the source item (and version).
        /// </summary>
        public FileMetadata FetchListItemMetaData(FileMetadata fileMetadata, object crawler, List<SKFieldMappingInfo> columnMappings, SKListOrLibrary destList,
            object destLibraryItems, object destListExpando, bool createFieldInDestination, SKFileSystemTree file, string srcSiteUrl, string srcSiteName,
            Dictionary<string, string> defaultValues, FileVersionInfo fileVersion)
        {
            // A null input gets a fresh FileMetadata, so the result is never null.
            fileMetadata = fileMetadata ?? new FileMetadata();
            var properties = SourceProperties(file, fileVersion);

            // A null mappings list means no mapped columns. Entries without a destination field or
            // without any source field are skipped.
            foreach (var mapping in columnMappings ?? new List<SKFieldMappingInfo>())
            {
                var source = mapping?.MappedSourceFields?.FirstOrDefault();
                if (mapping?.DestField == null || source == null)
                    continue;
                string value = null;
                // The internal name is tried first, then the display name. The properties lookup
                // ignores case whenever it holds any entries, so 'cm:Title' matches 'cm:title'. A
                // source property that is absent writes nothing, which leaves the column to the
                // defaults below.
                if ((source.InternalName != null && properties.TryGetValue(source.InternalName, out value)) || (source.DisplayName != null && properties.TryGetValue(source.DisplayName, out value)))
                    SetValue(fileMetadata.FieldValues, mapping.DestField.InternalName, mapping.DestField.FieldTypeAsString, value);
            }
            // A default only adds a missing column as Text or fills one whose value is null or
            // empty, so a mapped value is never overwritten. A default Department=Sales leaves
            // Department=HR alone but fills an empty Department.
            foreach (var defaultValue in defaultValues ?? new Dictionary<string, string>())
            {
                var existing = fileMetadata.FieldValues.FirstOrDefault(f => f.Name.Equals(defaultValue.Key, StringComparison.OrdinalIgnoreCase));
                if (existing == null)
                    fileMetadata.FieldValues.Add(new SKListItemFieldInfo(defaultValue.Key, "Text", "Text", defaultValue.Value));
                else if (string.IsNullOrEmpty(existing.Value))
                    existing.Value = defaultValue.Value;
            }

            // A tree node read from a listing may lack its stamps: the source item's own are used then,
            // and a stamp still unknown is left as the destination sets it.
            properties.TryGetValue("cm:creator", out var creator);
            properties.TryGetValue("cm:created", out var created);
            // The node's own Author wins over the source's cm:creator. For Editor, the version's
            // Editor entry wins over the author if there is one.
            string author = file?.Author ?? creator;
            string editor = fileVersion?.AuthorInfo?.FirstOrDefault(a => a.Name == "Editor")?.Value ?? author;
            // Created prefers the node's date over cm:created. Modified uses the version's source
            // date, else the node's. Both dates pass through UtcText.
            var stamps = new[] { ("Author", "User", author), ("Editor", "User", editor), ("Created", "DateTime", UtcText(file?.Created ?? created)),
                ("Modified", "DateTime", UtcText(fileVersion?.ModifiedDateOfSrc ?? file?.Modified)) };
            // Stamps with no value are skipped, so the destination keeps its own value for those
            // columns.
            foreach (var (name, type, value) in stamps.Where(s => !string.IsNullOrEmpty(s.Item3)))
                SetValue(fileMetadata.AuthorTimeStamps, name, type, value);
            return fileMetadata;
        }

        /// <summary>
        /// Returns an empty dictionary unless the run is an Alfresco run with a connection
        /// configured and the node has an ID. For any other source the mapping loop therefore finds
        /// nothing.
        /// </summary>
        private Dictionary<string, string> SourceProperties(SKFileSystemTree file, FileVersionInfo fileVersion)
        {
            if (MigrationConfig?.MigrationModule != MigrationModule.Alfresco || MigrationConfig.AlfrescoConnection == null || string.IsNullOrEmpty(file?.ID))
                return new Dictionary<string, string>();
            using (var alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>())
            {
                // A token is fetched on every call, and each async service call is waited on
                // synchronously because the caller is synchronous.
                alfrescoService.Token = alfrescoService.InitializeAccessToken(MigrationConfig.AlfrescoConnection).GetAwaiter().GetResult();
                string siteUrl = MigrationConfig.AlfrescoConnection.SiteUrl;
                // The version label is rebuilt from the packed number. VersionNumber 1026 gives
                // 1026/512=2 and 1026%512=2, so the label is '2.2'. 512 gives '1.0'. A number of 0
                // or less reads the node itself.
                var properties = fileVersion != null && fileVersion.VersionNumber > 0
                    ? alfrescoService.GetNodeVersionMetadata(siteUrl, file.ID, $"{fileVersion.VersionNumber / 512}.{fileVersion.VersionNumber % 512}").GetAwaiter().GetResult()
                    : alfrescoService.GetNodeMetadata(siteUrl, file.ID).GetAwaiter().GetResult();
                // A version has only its own properties; the node's fill in the rest.
                if (fileVersion != null && fileVersion.VersionNumber > 0)
                    foreach (var property in alfrescoService.GetNodeMetadata(siteUrl, file.ID).GetAwaiter().GetResult())
                        if (!properties.ContainsKey(property.Key))
                            properties[property.Key] = property.Value;
                // The copy uses a case-insensitive comparer, so mapping names match whatever their
                // case.
                return new Dictionary<string, string>(properties, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Adds or updates a field by name, ignoring case. An existing entry keeps its type and
        /// takes the new value, even a null one. A new entry uses type for both of its type fields.
        /// Empty names are ignored.
        /// </summary>
        private static void SetValue(List<SKListItemFieldInfo> values, string name, string type, string value)
        {
            if (string.IsNullOrEmpty(name))
                return;
            var existing = values.FirstOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                existing.Value = value;
            else
                values.Add(new SKListItemFieldInfo(name, type, type, value));
        }

        /// <summary>A date as SharePoint takes it (UTC, "yyyy-MM-ddTHH:mm:ssZ"); text that is no date is kept.</summary>
        private static string UtcText(string date)
        {
            // AssumeUniversal reads a date without an offset as UTC, so 10:00 stays 10:00Z, while
            // 10:00 with a +02:00 offset becomes 08:00Z. Null or non-date text comes back
            // unchanged.
            return DateTimeOffset.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed)
                ? parsed.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) : date;
        }

        /// <summary>
        /// The lookup runs across the whole site, not through the list. It returns null when
        /// nothing is at the URL, or when a folder was asked for and the item is not a folder. A
        /// folder found when isFolder is false is still returned.
        /// </summary>
        public XmlNode GetFileByUrl(Connection connection, string url, SKListOrLibrary destList, List<SKField> fields, bool isFolder)
        {
            var web = Web(connection, destList?.SiteUrl);
            var item = SharePointRequest.ItemAt(web, url);
            if (item == null || (isFolder && !item.IsFolder))
                return null;
            return item.ToRow();
        }
    }
}
