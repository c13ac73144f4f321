/*
 * Turns cloud items into SKFileSystemTree rows and hands the whole tree to the
 * ISKFileSystemToSPImporter in one call. Folder rows keep their cloud path, while each file row
 * points at a local copy written first to the temp folder. When the template asks for it,
 * ApplySharingLinks runs after the import and recreates the items' active sharing links on the
 * imported items. The tree and the list of written temp paths are the state the two stages and the
 * final cleanup share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Imports cloud items into SharePoint: each file is downloaded through the storage's service to a
    /// temporary file, then the file-system importer creates the folders and uploads the files; the
    /// temporary files are removed at the end. A file that cannot be downloaded gets an error row.
    /// </summary>
    public class SKCloudToSPImport : SKMigratorBase, ISKCloudToSPImport
    {
        public SKCloudToSPImport(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task StartImportFromCloudToSp(List<SKCloudItemInfo> items, CloudStorage storage, Resource target, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template, CloudStorageServices services)
        {
            // tree collects what the importer will receive; downloaded lists the temp files
            // written in full, which the finally block removes.
            var config = OMigrationConfigPackage;
            var tree = new List<SKFileSystemTree>();
            var downloaded = new List<string>();
            try
            {
                foreach (var item in items ?? new List<SKCloudItemInfo>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    // Folders are not downloaded; their row keeps the cloud FullUrl.
                    if (IsFolder(item))
                    {
                        tree.Add(ToTree(item, item.FullUrl, SharePointSiteObject.FileSystemFolder));
                        continue;
                    }
                    // A fresh GUID in 'N' form (32 hex digits) followed by the item's extension,
                    // such as '.pdf', gives a temp name that cannot clash with another download.
                    string localPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + item.Extension);
                    try
                    {
                        // Both streams are closed when the copy ends, before the path is recorded.
                        using (var source = await Download(item, storage, services))
                        using (var file = File.Create(localPath))
                            await source.CopyToAsync(file);
                        // Recorded only after a complete copy; the tree row is added only then
                        // too.
                        downloaded.Add(localPath);
                        tree.Add(ToTree(item, localPath, SharePointSiteObject.FileSystemFile));
                    }
                    catch (Exception e) when (!(e is OperationCanceledException))
                    {
                        // Cancellation is not caught here and ends the run. Any other failure,
                        // including a storage Download does not support, leaves the item out of
                        // the tree and the loop goes on.
                        config.Logger?.LogException(e);
                        // The row is reported once as created, then again with SaveMode.Append
                        // after ItemErrorStatusInitializer gives it the error text.
                        var row = MigrationHelper.CreateItemDetails(item.Name, SharePointSiteObject.File.ToString(), SharePointSiteObject.File, config,
                            item.AbsoluteUrl, siteUrl, sourceObjectPath: item.FullUrl);
                        config.NotifyItemTransferred(row);
                        MigrationHelper.ItemErrorStatusInitializer(row, $"The file '{item.AbsoluteUrl}' could not be downloaded: {e.Message}");
                        config.NotifyItemTransferred(row, SaveMode.Append);
                    }
                }
                // The importer runs once for the whole tree, after every download, and is disposed
                // afterwards.
                using (var importer = MigrationBaseFactory.GetInstance<ISKFileSystemToSPImporter>())
                    await importer.StartImportFromFsToSP(tree, target, siteUrl, importOptions, template);
                // Links are applied only after the import, because each one needs its item already
                // present at the destination; a null template skips them.
                if (template?.CanConsiderSharingLinks == true)
                    await ApplySharingLinks(items, tree, target, siteUrl, importOptions, template);
            }
            finally
            {
                // Runs on success, failure and cancellation alike; an IOException on one delete is
                // ignored so the remaining files are still tried.
                foreach (var path in downloaded)
                {
                    try { File.Delete(path); }
                    catch (IOException) { }
                }
            }
        }

        /// <summary>
        /// The source's shared links, as the copy options take them: each active link of an imported
        /// item becomes a sharing link of its kind there, with its expiry and, when the source link had
        /// a password, the options' default password; a link for anyone only when external links are
        /// considered. Where the copy keeps unique permissions, the site group the options name gets,
        /// on the item, the level the link gives (Edit or Read) through the run's permission level mappings.
        /// </summary>
        private async Task ApplySharingLinks(List<SKCloudItemInfo> items, List<SKFileSystemTree> tree, Resource target, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template)
        {
            var config = OMigrationConfigPackage;
            // Gives the destination list and the base folder passed to DestinationPath below for
            // each item.
            var list = SKFileSystemToSPImporter.TargetList(config.DestinationConnection, target, siteUrl, out string baseFolder);
            var web = list.Web;
            var destList = SharePointRequest.ToModel(list);
            // Only Owners, Members or Visitors map to the web's associated group; any other choice
            // leaves group null, which skips the permission grant.
            var group = template.SelectedBoxGroupType == SPGroupType.Owners ? web.AssociatedOwnerGroup
                : template.SelectedBoxGroupType == SPGroupType.Members ? web.AssociatedMemberGroup
                : template.SelectedBoxGroupType == SPGroupType.Visitors ? web.AssociatedVisitorGroup : null;
            using (var helper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>())
            using (var permissionMigrator = MigrationBaseFactory.GetInstance<ISKPermissionMigrator>())
            {
                foreach (var item in (items ?? new List<SKCloudItemInfo>()).Where(i => i.SharingLink?.IsActive == true))
                {
                    var link = item.SharingLink;
                    // Items are matched to tree rows by ID, so an item whose download failed has
                    // no row and is skipped.
                    var placed = tree.FirstOrDefault(t => t.ID == item.ID);
                    if (placed == null || (link.AllowsAnonymousAccess && !template.CanConsiderExternalSharingLinks))
                        continue;
                    string destPath;
                    // DestinationPath throws InvalidOperationException where it cannot place the
                    // item; only that item's link is skipped.
                    try { destPath = SKFileSystemToSPImporter.DestinationPath(helper, placed, baseFolder, importOptions); }
                    catch (InvalidOperationException) { continue; }
                    // An item not found at destPath, for example one the import did not create, is
                    // skipped.
                    var spItem = SharePointRequest.ItemAt(web, destPath);
                    if (spItem == null)
                        continue;
                    // Only OrganizationEdit and AnonymousEdit count as edit links; every other
                    // kind is treated as Read.
                    bool isEdit = link.LinkKind == SharingLinkKind.OrganizationEdit || link.LinkKind == SharingLinkKind.AnonymousEdit;
                    lock (web.Server.SyncRoot)
                    {
                        var shared = new SharePointHost.SPSharingLink
                        {
                            ItemUrl = destPath,
                            List = list,
                            LinkKind = link.LinkKind.ToString(),
                            IsEditLink = isEdit,
                            Expiration = link.Expiration,
                            Password = link.CanUpdatePassword ? template.SharingLinkDefaultPassword : null
                        };
                        // The URL is built after the object exists so it can use the link's own
                        // ShareId: the server's base URL, the item path, then '?share=' and that
                        // ID.
                        shared.Url = web.Server.BaseUrl + destPath + "?share=" + shared.ShareId;
                        web.SharingLinks.Add(shared);
                    }
                    if (!template.IsUniquePermissions || group == null)
                        continue;
                    string level = SKSiteObjectMappings.MapPermissionLevel(config.PermisssionLevelMappings, new SKPermission { Name = isEdit ? "Edit" : "Read" });
                    // The grant applies to the single destination item, addressed by its Id.
                    await permissionMigrator.MigrateItemPermission(destList, new List<PermissionInfo>
                    {
                        new PermissionInfo { Name = group.Title, LoginName = group.LoginName, PrincipalType = PrincipalType.Group, PermissionLevels = level }
                    }, spItem.Id, item.Name, item.AbsoluteUrl, destPath, true);
                }
            }
        }

        /// <summary>Folders carry a folder site object type: the OneDrive screen's Folder, or BoxFolder, DropboxFolder, GoogleDriveFolder.</summary>
        internal static bool IsFolder(SKCloudItemInfo item) => item.Type == SharePointSiteObject.Folder || item.Type == SharePointSiteObject.BoxFolder
            || item.Type == SharePointSiteObject.DropboxFolder || item.Type == SharePointSiteObject.GoogleDriveFolder;

        /// <summary>
        /// Dropbox downloads by the item's path (FullUrl), the others by ItemId. Box and Google
        /// Drive also pass AdditionalInfo, Google Drive as the MIME type. OneDrive passes the
        /// shared drive ID only for a shared item.
        /// </summary>
        private static Task<Stream> Download(SKCloudItemInfo item, CloudStorage storage, CloudStorageServices services)
        {
            switch (storage)
            {
                case CloudStorage.Dropbox:
                    return services.DropBoxService.DownloadFile(item.FullUrl);
                case CloudStorage.Box:
                    // The Box, OneDrive and Google Drive calls are wrapped in Task.Run, so they
                    // run on the thread pool.
                    return Task.Run(() => services.BoxService.DownloadFile(new BoxItem { Id = item.ItemId, Name = item.Name, Type = BoxModelItemType.file }, item.AdditionalInfo));
                case CloudStorage.OneDrive:
                    return Task.Run(() => services.OneDriveService.DownloadFile(item.ItemId, item.IsSharedItem ? item.SharedDriveId : null));
                case CloudStorage.GoogleDrive:
                    return Task.Run(() => services.GoogleDriveService.DownloadFile(new GDItem { Id = item.ItemId, Title = item.Name, MimeType = item.AdditionalInfo }));
                default:
                    // Thrown inside the caller's per-file try, so each file of an unsupported
                    // storage gets its own error row.
                    throw new NotSupportedException($"No download for {storage}.");
            }
        }

        /// <summary>
        /// fullUrl and type come from the caller, so a file row points at its temp copy as a
        /// FileSystemFile; ID is kept so ApplySharingLinks can find the row again.
        /// </summary>
        private static SKFileSystemTree ToTree(SKCloudItemInfo item, string fullUrl, SharePointSiteObject type) => new SKFileSystemTree
        {
            ID = item.ID,
            ParentId = item.ParentId,
            Name = item.Name,
            NameWithOutExtension = item.NameWithOutExtension,
            Extension = item.Extension,
            Url = item.Url,
            FullUrl = fullUrl,
            AbsoluteUrl = item.AbsoluteUrl,
            SourceItemTitle = item.SourceItemTitle,
            Size = item.Size,
            Author = item.Author,
            Editor = item.Editor,
            Created = item.Created,
            Modified = item.Modified,
            Type = type,
            ItemsCount = item.ItemsCount
        };
    }
}
