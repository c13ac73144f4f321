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
            var list = TargetList(config.DestinationConnection, destination, siteUrl, out string baseFolder);
            var destList = SharePointRequest.ToModel(list);

            var items = (fileSystemTree ?? new List<SKFileSystemTree>())
                .OrderBy(i => IsFolder(i) ? 0 : 1).ThenBy(i => (i.Url ?? string.Empty).Trim('/').Count(c => c == '/')).ToList();
            using (var helper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>())
            {
                foreach (var item in items)
                {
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
            var row = MigrationHelper.CreateItemDetails(item.SourceItemTitle ?? item.Name, kind.ToString(), kind, config, item.FullUrl, siteUrl,
                destinationObjectId: destList.Id, sourceObjectPath: item.FullUrl, sourceItemId: item.ID);
            row.Size = isFolder ? 0 : item.Size;
            config.NotifyItemTransferred(row);
            try
            {
                string destPath = DestinationPath(helper, item, baseFolder, importOptions);
                var segments = destPath.Split('/').ToList();
                row.DestinationPath = destPath;
                string parent = destPath.Substring(0, destPath.LastIndexOf('/'));

                int itemId;
                if (isFolder)
                {
                    var existing = SharePointRequest.ItemAt(SharePointRequest.Web(config.DestinationConnection, siteUrl), destPath);
                    if (existing != null)
                    {
                        MigrationHelper.ItemSkipInitializer(segments.Last(), kind, destList.Title, row);
                        return;
                    }
                    using (var folderMigrator = MigrationBaseFactory.GetInstance<ISKListFolderMigrator>())
                        itemId = await folderMigrator.CreateOrUpdateFolder(new List<SKListItemFieldInfo>(), destList, segments.Last(), parent, 0, siteUrl);
                    if (itemId == 0)
                        throw new InvalidOperationException($"The folder '{destPath}' could not be created.");
                }
                else
                {
                    var check = await helper.CanMigrateFileToSP(item, destPath, config.DestinationConnection?.SiteUrl + destPath, destList, template);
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
                    config.SetItemSize(item.Size);
                }

                // The local time stamps and owner become the item's.
                var metadata = new FileMetadata { AuthorTimeStamps = Stamps(item) };
                var result = await helper.UpdateMetaDataOfFile(destList, item.FullUrl, destPath, metadata);
                row.Action = MigrateAction.ADD;
                if (!string.IsNullOrEmpty(result.Item2))
                    MigrationHelper.ItemWarningInitializer(row, "Imported, but its time stamps could not be set: " + result.Item2);
                else
                    MigrationHelper.ItemSuccessInitializer(row);
            }
            catch (OperationCanceledException)
            {
                MigrationHelper.ItemAbortStatusInitializer(row);
                throw;
            }
            catch (Exception ex)
            {
                config.Logger?.LogException(ex, $"ImportItem: While importing '{item.FullUrl}', following exception occurred: ");
                MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
            }
            finally
            {
                config.NotifyItemTransferred(row, SaveMode.Append);
            }
        }

        /// <summary>
        /// The library destination names at siteUrl, and the folder the tree goes into: a folder
        /// chosen as the destination, otherwise the library's root.
        /// </summary>
        internal static SharePointHost.SPList TargetList(SPMigrator.Helper.Common.Connection connection, Resource destination, string siteUrl, out string baseFolder)
        {
            var web = SharePointRequest.Web(connection, siteUrl);
            var list = (Guid.TryParse(destination?.ID, out var id) ? web.GetListById(id) : null)
                       ?? web.GetListForUrl(destination?.Url ?? string.Empty)
                       ?? throw new InvalidOperationException($"The library '{destination?.Name}' does not exist at {siteUrl}.");
            baseFolder = destination?.NodeType == SharePointSiteObject.Folder && !string.IsNullOrEmpty(destination.Url)
                ? list.ResolveUrl(destination.Url) : list.RootFolderUrl;
            return list;
        }

        /// <summary>
        /// Where item goes below baseFolder: each segment of its path must be a valid SharePoint
        /// name, or be made one when the options allow it (else this throws).
        /// </summary>
        internal static string DestinationPath(ISKFileSystemToSPHelper helper, SKFileSystemTree item, string baseFolder, ImportCopyOptionsMessage importOptions)
        {
            bool isFolder = IsFolder(item);
            var segments = (item.Url ?? item.Name ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            for (int i = 0; i < segments.Count; i++)
            {
                bool segmentIsFolder = isFolder || i < segments.Count - 1;
                if (helper.IsValidName(segments[i], segmentIsFolder))
                    continue;
                if (importOptions?.CanAllowSpecialChars != true)
                    throw new InvalidOperationException($"The name '{segments[i]}' contains characters SharePoint does not allow.");
                segments[i] = string.IsNullOrEmpty(importOptions.ReplaceWith) ? helper.EncodePath(segments[i]) : ReplaceInvalid(helper, segments[i], importOptions.ReplaceWith);
            }
            return baseFolder.TrimEnd('/') + "/" + string.Join("/", segments);
        }

        private static List<SKListItemFieldInfo> Stamps(SKFileSystemTree item)
        {
            var stamps = new List<SKListItemFieldInfo>();
            if (DateTime.TryParse(item.Created, out var created))
                stamps.Add(new SKListItemFieldInfo { Name = "Created", Value = created.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") });
            if (DateTime.TryParse(item.Modified, out var modified))
                stamps.Add(new SKListItemFieldInfo { Name = "Modified", Value = modified.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") });
            if (!string.IsNullOrWhiteSpace(item.Author))
            {
                stamps.Add(new SKListItemFieldInfo { Name = "Author", Value = item.Author });
                stamps.Add(new SKListItemFieldInfo { Name = "Editor", Value = item.Author });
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
