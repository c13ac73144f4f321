/*
 * Imports a file-system tree into a library. StartImportFromFsToSP finds the library and base
 * folder with TargetList, sorts folders before files and shallow before deep, and passes each item
 * to ImportItem in turn. ImportItem reports the item, builds its path with DestinationPath,
 * creates the folder or checks and uploads the file, then writes the stamps and mapped values from
 * Stamps and MappedValues. Every outcome ends in a final row notification. The static helpers are
 * internal and are also called by the spreadsheet-driven import, which relies on TargetList giving
 * the same base folder for the same arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Imports a local folder tree into a library: folders are created (parents first), files
    /// uploaded in slices, then their created/modified stamps and author written. Names SharePoint
    /// refuses are replaced when the options allow it, otherwise the item is reported as failed.
    /// </summary>
    public class SKFileSystemToSPImporter : SKMigratorBase, ISKFileSystemToSPImporter
    {
        public SKFileSystemToSPImporter(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task StartImportFromFsToSP(List<SKFileSystemTree> fileSystemTree, Resource destination, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template)
        {
            var config = OMigrationConfigPackage;
            // baseFolder is the server-relative folder that every destination path is built under.
            var list = TargetList(config.DestinationConnection, destination, siteUrl, out string baseFolder);
            var destList = SharePointRequest.ToModel(list);
            // A folder opened in the destination pane arrives as siteUrl; past here it names the web.
            siteUrl = list.Web.Url;

            // Parents exist before their children: folders sort first, then by the count of '/' in
            // the trimmed path, so "/A" (0) precedes "/A/B" (1), and files follow all folders.
            // OrderBy is stable, so equal keys keep their input order.
            var items = (fileSystemTree ?? new List<SKFileSystemTree>())
                .OrderBy(i => IsFolder(i) ? 0 : 1).ThenBy(i => (i.Url ?? string.Empty).Trim('/').Count(c => c == '/')).ToList();
            using (var helper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>())
            {
                foreach (var item in items)
                {
                    // ImportItem rethrows a cancellation, which ends this loop; any other failure
                    // is recorded on the item and the loop goes on.
                    config.CancellationToken.ThrowIfCancellationRequested();
                    await ImportItem(item, helper, destList, baseFolder, siteUrl, importOptions, template);
                }
            }
        }

        private async Task ImportItem(SKFileSystemTree item, ISKFileSystemToSPHelper helper, SKListOrLibrary destList, string baseFolder, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template)
        {
            var config = OMigrationConfigPackage;
            bool isFolder = IsFolder(item);
            var kind = isFolder ? SharePointSiteObject.Folder : SharePointSiteObject.File;
            // The row starts as in progress and is reported now; the finally block appends its
            // final state, so each item is reported twice.
            var row = MigrationHelper.CreateItemDetails(item.SourceItemTitle ?? item.Name, kind.ToString(), kind, config, item.FullUrl, siteUrl,
                destinationObjectId: destList.Id, sourceObjectPath: item.FullUrl, sourceItemId: item.ID);
            row.Size = isFolder ? 0 : item.Size;
            config.NotifyItemTransferred(row);
            try
            {
                // An invalid name that the options do not allow to be replaced throws here and
                // lands in the error catch.
                string destPath = DestinationPath(helper, item, baseFolder, importOptions);
                var segments = destPath.Split('/').ToList();
                row.DestinationPath = destPath;
                // destPath always contains '/', since DestinationPath joins baseFolder and the
                // segments with one. Example: "/sites/x/Docs/A/b.txt" has the parent
                // "/sites/x/Docs/A".
                string parent = destPath.Substring(0, destPath.LastIndexOf('/'));

                int itemId;
                if (isFolder)
                {
                    // An existing folder is marked skipped and its metadata is not rewritten; the
                    // finally block still reports it.
                    var existing = SharePointRequest.ItemAt(SharePointRequest.Web(config.DestinationConnection, siteUrl), destPath);
                    if (existing != null)
                    {
                        MigrationHelper.ItemSkipInitializer(segments.Last(), kind, destList.Title, row);
                        return;
                    }
                    using (var folderMigrator = MigrationBaseFactory.GetInstance<ISKListFolderMigrator>())
                        itemId = await folderMigrator.CreateOrUpdateFolder(new List<SKListItemFieldInfo>(), destList, segments.Last(), parent, 0, siteUrl);
                    // An id of 0 from CreateOrUpdateFolder means no folder was created, so it
                    // counts as an error.
                    if (itemId == 0)
                        throw new InvalidOperationException($"The folder '{destPath}' could not be created.");
                }
                else
                {
                    // The full URL is the connection's SiteUrl followed by the server-relative
                    // destPath.
                    var check = await helper.CanMigrateFileToSP(item, destPath, config.DestinationConnection?.SiteUrl + destPath, destList, template);
                    // A check that raised is an error, while a check that refuses the file only
                    // skips it.
                    if (check.IsException)
                        throw new InvalidOperationException(check.ExceptionMessage);
                    if (!check.CanMigrateItem)
                    {
                        MigrationHelper.ItemSkipInitializer(segments.Last(), kind, destList.Title, row);
                        return;
                    }
                    Tuple<string, string> upload;
                    using (var client = new SKClient(config.DestinationConnection, siteUrl, config))
                        upload = await Task.Run(() => client.UploadLargeFileFromFSToO365(item.FullUrl, item.Size, destPath, destList.Id, true));
                    if (!string.IsNullOrEmpty(upload.Item2))
                        throw new InvalidOperationException(upload.Item2);
                    // The size counts toward the run only after the upload succeeded.
                    config.SetItemSize(item.Size);
                }

                // The local time stamps and owner become the item's, and the mapped properties its columns.
                var metadata = new FileMetadata { AuthorTimeStamps = Stamps(item), FieldValues = MappedValues(item, isFolder, template, importOptions) };
                // Folders and files both get the metadata. A failure here leaves the item added,
                // with a warning instead of an error.
                var result = await helper.UpdateMetaDataOfFile(destList, item.FullUrl, destPath, metadata);
                row.Action = MigrateAction.ADD;
                if (!string.IsNullOrEmpty(result.Item2))
                    MigrationHelper.ItemWarningInitializer(row, "Imported, but its time stamps could not be set: " + result.Item2);
                else
                    MigrationHelper.ItemSuccessInitializer(row);
            }
            catch (OperationCanceledException)
            {
                // The row is marked aborted and the cancellation is rethrown so the outer loop
                // stops.
                MigrationHelper.ItemAbortStatusInitializer(row);
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and recorded on the item, and the import moves on to
                // the next one.
                config.Logger?.LogException(ex, $"ImportItem: While importing '{item.FullUrl}', following exception occurred: ");
                MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
            }
            finally
            {
                // Runs after success, skip, error or abort alike, including the early returns
                // above.
                config.NotifyItemTransferred(row, SaveMode.Append);
            }
        }

        /// <summary>
        /// The library destination names at siteUrl, and the folder the tree goes into: a folder
        /// chosen as the destination, or the library's folder siteUrl is the URL of (the folder opened
        /// in the destination pane), otherwise the library's root.
        /// </summary>
        internal static SharePointHost.SPList TargetList(SPMigrator.Helper.Common.Connection connection, Resource destination, string siteUrl, out string baseFolder)
        {
            var web = SharePointRequest.Web(connection, siteUrl);
            // The GUID id is tried first, then the destination's URL; a null or non-GUID ID skips
            // the id lookup.
            var list = (Guid.TryParse(destination?.ID, out var id) ? web.GetListById(id) : null)
                       ?? web.GetListForUrl(destination?.Url ?? string.Empty)
                       ?? throw new InvalidOperationException($"The library '{destination?.Name}' does not exist at {siteUrl}.");
            // This is the path that siteUrl points to; it is used as the base only when it lies
            // inside the library.
            string opened = web.ResolvePath(siteUrl);
            // The prefix includes the trailing slash. With the root at "/sites/x/Docs",
            // "/sites/x/Docs/2020" becomes the base, but "/sites/x/Docsa" falls back to the root.
            baseFolder = destination?.NodeType == SharePointSiteObject.Folder && !string.IsNullOrEmpty(destination.Url)
                ? list.ResolveUrl(destination.Url)
                : opened.StartsWith(list.RootFolderUrl + "/", StringComparison.OrdinalIgnoreCase) ? opened : list.RootFolderUrl;
            return list;
        }

        /// <summary>
        /// Where item goes below baseFolder: each segment of its path must be a valid SharePoint
        /// name, or be made one when the options allow it (else this throws).
        /// </summary>
        internal static string DestinationPath(ISKFileSystemToSPHelper helper, SKFileSystemTree item, string baseFolder, ImportCopyOptionsMessage importOptions)
        {
            bool isFolder = IsFolder(item);
            // Url is preferred over Name, and both slash kinds split. The last segment is the item
            // itself, and every segment before it is a folder.
            var segments = (item.Url ?? item.Name ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            for (int i = 0; i < segments.Count; i++)
            {
                // Folder and file names are checked separately, since the helper is told which one
                // each segment is.
                bool segmentIsFolder = isFolder || i < segments.Count - 1;
                if (helper.IsValidName(segments[i], segmentIsFolder))
                    continue;
                // Only an explicit true allows a replacement; null options throw on the first
                // invalid segment.
                if (importOptions?.CanAllowSpecialChars != true)
                    throw new InvalidOperationException($"The name '{segments[i]}' contains characters SharePoint does not allow.");
                // Without ReplaceWith the helper's encoding is kept as is; with it, only the
                // refused characters take ReplaceWith.
                segments[i] = string.IsNullOrEmpty(importOptions.ReplaceWith) ? helper.EncodePath(segments[i]) : ReplaceInvalid(helper, segments[i], importOptions.ReplaceWith);
            }
            // Example: the base "/sites/x/Docs/" and the Url "\A\b.txt" give
            // "/sites/x/Docs/A/b.txt".
            return baseFolder.TrimEnd('/') + "/" + string.Join("/", segments);
        }

        /// <summary>
        /// The column values the file-system property mappings give the item: each destination column
        /// takes the value of its mapped property (Name, Title, Created, Modified, Author, Editor, or an
        /// Office document's own property when the options read them); the content type mapped to
        /// File or Folder becomes the item's. Properties the item lacks set nothing.
        /// </summary>
        internal static List<SKListItemFieldInfo> MappedValues(SKFileSystemTree item, bool isFolder, ContentMigrationTemplateMessage template, ImportCopyOptionsMessage importOptions)
        {
            // Keys ignore case, so a mapping's source "created" finds "Created". Dates go through
            // Utc, and Editor falls back to Author.
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["Name"] = item.Name,
                ["Title"] = item.NameWithOutExtension ?? System.IO.Path.GetFileNameWithoutExtension(item.Name ?? string.Empty),
                ["Created"] = Utc(item.Created),
                ["Modified"] = Utc(item.Modified),
                ["Author"] = item.Author,
                ["Editor"] = item.Editor ?? item.Author
            };
            // Office properties are read only for files and only when the option is set. A
            // property with the same name, such as Title or Author, replaces the file-system
            // value.
            if (!isFolder && importOptions?.CanExtractOfficeProperties == true)
                foreach (var property in OfficeProperties(item.FullUrl))
                    properties[property.Key] = property.Value;
            var values = new List<SKListItemFieldInfo>();
            foreach (var mapping in template?.FileSystemColumnMappings ?? new List<SKFieldMappingInfo>())
            {
                // Only the first source field of a mapping is used, and mappings without a
                // destination field give no value.
                string source = mapping?.DestField == null ? null : mapping.MappedSourceFields?.FirstOrDefault()?.InternalName;
                // Missing or empty values are left out, so the destination column is not touched.
                if (source != null && properties.TryGetValue(source, out string value) && !string.IsNullOrEmpty(value))
                    values.Add(new SKListItemFieldInfo(mapping.DestField.InternalName, mapping.DestField.FieldTypeAsString, mapping.DestField.FieldTypeAsString, value));
            }
            // The content type is matched case-insensitively by the key name "File" or "Folder",
            // depending on the item.
            var contentType = template?.ContentTypeMapping?.FirstOrDefault(m => string.Equals(m.Key?.Name, isFolder ? "Folder" : "File", StringComparison.OrdinalIgnoreCase)).Value;
            if (!string.IsNullOrEmpty(contentType?.Id?.Value))
                values.Add(new SKListItemFieldInfo { Name = "ContentTypeId", Value = contentType.Id.Value });
            return values;
        }

        /// <summary>
        /// The document properties of an Office (Open XML) file (its summary, extended and custom ones) or of
        /// a PDF file (its document information), as the property mapping dialog offers them.
        /// </summary>
        private static Dictionary<string, string> OfficeProperties(string path)
        {
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A null path gives an empty extension, which matches no type and returns no
            // properties.
            string extension = System.IO.Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
            try
            {
                if (extension == ".pdf")
                {
                    // For a PDF, every entry of the document information dictionary is copied
                    // under its own key.
                    var reader = new iTextSharp.text.pdf.PdfReader(path);
                    foreach (var entry in reader.Info)
                        properties[entry.Key] = entry.Value;
                    reader.Close();
                    return properties;
                }
                // The type is chosen by extension prefix: ".doc" and ".dot" open as Word, ".xl" as
                // a spreadsheet, ".pp" and ".pot" as a presentation, each read-only. Any other
                // extension gives null.
                using (DocumentFormat.OpenXml.Packaging.OpenXmlPackage document =
                       extension.StartsWith(".doc") || extension.StartsWith(".dot") ? DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(path, false)
                       : extension.StartsWith(".xl") ? DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(path, false)
                       : extension.StartsWith(".pp") || extension.StartsWith(".pot") ? (DocumentFormat.OpenXml.Packaging.OpenXmlPackage)DocumentFormat.OpenXml.Packaging.PresentationDocument.Open(path, false)
                       : null)
                {
                    if (document == null)
                        return properties;
                    var summary = document.PackageProperties;
                    // The summary properties are stored under the names the mapping offers:
                    // Creator as Author, Description as Comments and LastModifiedBy as
                    // LastSavedBy.
                    properties["Title"] = summary.Title;
                    properties["Subject"] = summary.Subject;
                    properties["Author"] = summary.Creator;
                    properties["Keywords"] = summary.Keywords;
                    properties["Comments"] = summary.Description;
                    properties["Category"] = summary.Category;
                    properties["LastSavedBy"] = summary.LastModifiedBy;
                    // Only one of the three casts succeeds, so the chain picks that package's
                    // extended part.
                    var extended = (document as DocumentFormat.OpenXml.Packaging.WordprocessingDocument)?.ExtendedFilePropertiesPart
                                   ?? (document as DocumentFormat.OpenXml.Packaging.SpreadsheetDocument)?.ExtendedFilePropertiesPart
                                   ?? (document as DocumentFormat.OpenXml.Packaging.PresentationDocument)?.ExtendedFilePropertiesPart;
                    properties["Company"] = extended?.Properties?.Company?.Text;
                    properties["Manager"] = extended?.Properties?.Manager?.Text;
                    var custom = (document as DocumentFormat.OpenXml.Packaging.WordprocessingDocument)?.CustomFilePropertiesPart
                                 ?? (document as DocumentFormat.OpenXml.Packaging.SpreadsheetDocument)?.CustomFilePropertiesPart
                                 ?? (document as DocumentFormat.OpenXml.Packaging.PresentationDocument)?.CustomFilePropertiesPart;
                    // Custom properties are added last under their own names, so a custom "Title"
                    // replaces the summary one.
                    foreach (var property in custom?.Properties?.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>()
                                             ?? Enumerable.Empty<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>())
                        properties[property.Name] = property.InnerText;
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is DocumentFormat.OpenXml.Packaging.OpenXmlPackageException || e is System.IO.FileFormatException)
            {
                // An old binary Office file, or a damaged Office or PDF file, has no properties to read here.
            }
            // Only the three caught exception types yield empty properties; any other error
            // reaches ImportItem, which marks the item failed.
            return properties;
        }

        /// <summary>
        /// Parsing uses the current culture, and the parsed value is converted to UTC in the
        /// "yyyy-MM-ddTHH:mm:ssZ" form. Null or unparseable text gives null, which MappedValues
        /// skips.
        /// </summary>
        private static string Utc(string date) => DateTime.TryParse(date, out var value) ? value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") : null;

        private static List<SKListItemFieldInfo> Stamps(SKFileSystemTree item)
        {
            var stamps = new List<SKListItemFieldInfo>();
            // Each stamp is written only when it parses, so a bad Created still lets Modified be
            // set.
            if (DateTime.TryParse(item.Created, out var created))
                stamps.Add(new SKListItemFieldInfo { Name = "Created", Value = created.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") });
            if (DateTime.TryParse(item.Modified, out var modified))
                stamps.Add(new SKListItemFieldInfo { Name = "Modified", Value = modified.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") });
            // Author and Editor are written together and only when there is an author; Editor
            // falls back to Author.
            if (!string.IsNullOrWhiteSpace(item.Author))
            {
                stamps.Add(new SKListItemFieldInfo { Name = "Author", Value = item.Author });
                stamps.Add(new SKListItemFieldInfo { Name = "Editor", Value = string.IsNullOrWhiteSpace(item.Editor) ? item.Author : item.Editor });
            }
            return stamps;
        }

        private static string ReplaceInvalid(ISKFileSystemToSPHelper helper, string name, string replaceWith)
        {
            // EncodePath marks each refused character with '_'; those places take replaceWith.
            string encoded = helper.EncodePath(name);
            var builder = new System.Text.StringBuilder();
            for (int i = 0; i < encoded.Length; i++)
                builder.Append(encoded[i] == '_' && (i >= name.Length || name[i] != '_') ? replaceWith : encoded[i].ToString());
            return builder.ToString();
        }

        // A scheduled job's walk types its folders Folder, and a stored tree's Type comes back from JSON as a number.
        internal static bool IsFolder(SKFileSystemTree item) => Enum.TryParse(Convert.ToString(item.Type), out SharePointSiteObject type)
            && (type == SharePointSiteObject.FileSystemFolder || type == SharePointSiteObject.Folder);
    }
}
