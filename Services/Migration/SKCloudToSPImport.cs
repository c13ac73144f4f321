using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.MessageType;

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
            var config = OMigrationConfigPackage;
            var tree = new List<SKFileSystemTree>();
            var downloaded = new List<string>();
            try
            {
                foreach (var item in items ?? new List<SKCloudItemInfo>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    if (IsFolder(item))
                    {
                        tree.Add(ToTree(item, item.FullUrl, SharePointSiteObject.FileSystemFolder));
                        continue;
                    }
                    string localPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + item.Extension);
                    try
                    {
                        using (var source = await Download(item, storage, services))
                        using (var file = File.Create(localPath))
                            await source.CopyToAsync(file);
                        downloaded.Add(localPath);
                        tree.Add(ToTree(item, localPath, SharePointSiteObject.FileSystemFile));
                    }
                    catch (Exception e) when (!(e is OperationCanceledException))
                    {
                        config.Logger?.LogException(e);
                        var row = MigrationHelper.CreateItemDetails(item.Name, SharePointSiteObject.File.ToString(), SharePointSiteObject.File, config,
                            item.AbsoluteUrl, siteUrl, sourceObjectPath: item.FullUrl);
                        config.NotifyItemTransferred(row);
                        MigrationHelper.ItemErrorStatusInitializer(row, $"The file '{item.AbsoluteUrl}' could not be downloaded: {e.Message}");
                        config.NotifyItemTransferred(row, SaveMode.Append);
                    }
                }
                using (var importer = MigrationBaseFactory.GetInstance<ISKFileSystemToSPImporter>())
                    await importer.StartImportFromFsToSP(tree, target, siteUrl, importOptions, template);
            }
            finally
            {
                foreach (var path in downloaded)
                {
                    try { File.Delete(path); }
                    catch (IOException) { }
                }
            }
        }

        /// <summary>Folders carry a *Folder site object type (BoxFolder, DropboxFolder, ...).</summary>
        internal static bool IsFolder(SKCloudItemInfo item) => item.Type.ToString().EndsWith("Folder", StringComparison.Ordinal);

        private static Task<Stream> Download(SKCloudItemInfo item, CloudStorage storage, CloudStorageServices services)
        {
            switch (storage)
            {
                case CloudStorage.Dropbox:
                    return services.DropBoxService.DownloadFile(item.FullUrl);
                case CloudStorage.Box:
                    return Task.Run(() => services.BoxService.DownloadFile(new BoxItem { Id = item.ItemId, Name = item.Name, Type = BoxModelItemType.file }, item.AdditionalInfo));
                case CloudStorage.OneDrive:
                    return Task.Run(() => services.OneDriveService.DownloadFile(item.ItemId, item.IsSharedItem ? item.SharedDriveId : null));
                case CloudStorage.GoogleDrive:
                    return Task.Run(() => services.GoogleDriveService.DownloadFile(new GDItem { Id = item.ItemId, Title = item.Name, MimeType = item.AdditionalInfo }));
                default:
                    throw new NotSupportedException($"No download for {storage}.");
            }
        }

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
            Created = item.Created,
            Modified = item.Modified,
            Type = type,
            ItemsCount = item.ItemsCount
        };
    }
}
