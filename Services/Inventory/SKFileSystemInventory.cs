using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Inventory
{
    /// <summary>
    /// The inventory of local files and folders: one row per item of the tree the import screen
    /// read (its path, bytes, owners, and for a folder the items below it), flagged when the item
    /// could not be imported as it is (a name SharePoint refuses, a path past the URL limit).
    /// </summary>
    public class SKFileSystemInventory : SKMigratorBase, ISKFileSystemInventory
    {
        public SKFileSystemInventory(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartPrepareFileSystemInventoryData(List<SKFileSystemTree> fileSystemTree, ImportCopyOptionsMessage importOptions)
        {
            return Task.Run(() =>
            {
                var config = OMigrationConfigPackage;
                using (var helper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>())
                {
                    foreach (var item in fileSystemTree ?? new List<SKFileSystemTree>())
                    {
                        config.CancellationToken.ThrowIfCancellationRequested();
                        config.NotifyItemTransferred(ToInventoryItem(item, helper, importOptions));
                    }
                }
            });
        }

        /// <summary>The URL length SharePoint allows: 256 when the options keep URLs to it, else 400.</summary>
        internal static int UrlLimit(ImportCopyOptionsMessage importOptions) => importOptions?.IsLimitto256 == true ? 256 : SKConstant.O365UrlLimit;

        /// <summary>
        /// Where the importer would place item below baseFolder (destPath), and what stops it going
        /// there as it is: a name SharePoint refuses that the options do not replace, or a path past
        /// the URL limit; null when nothing does.
        /// </summary>
        internal static string CheckPath(SKFileSystemTree item, ISKFileSystemToSPHelper helper, ImportCopyOptionsMessage importOptions, string baseFolder, out string destPath)
        {
            try
            {
                destPath = SKFileSystemToSPImporter.DestinationPath(helper, item, baseFolder, importOptions);
            }
            catch (InvalidOperationException ex)
            {
                destPath = null;
                return ex.Message;
            }
            int limit = UrlLimit(importOptions);
            return destPath.Length > limit ? $"The path '{destPath}' is longer than the {limit} characters a SharePoint URL may hold." : null;
        }

        /// <summary>The inventory row of one item of the tree (the path checked below the library's root).</summary>
        internal static InventoryItem ToInventoryItem(SKFileSystemTree item, ISKFileSystemToSPHelper helper, ImportCopyOptionsMessage importOptions)
        {
            bool isFolder = SKFileSystemToSPImporter.IsFolder(item);
            var row = new InventoryItem
            {
                Name = item.SourceItemTitle ?? item.Name,
                Type = isFolder ? SKFileSystemObjectType.Folder : SKFileSystemObjectType.File,
                Path = item.AbsoluteUrl,
                FullPath = item.FullUrl,
                PathLength = item.FullUrl?.Length ?? 0,
                Extention = isFolder ? null : item.Extension,
                Size = isFolder ? item.FolderSize : item.Size,
                NoOfFiles = isFolder ? item.ItemsCount : 0,
                Created = item.Created,
                Modified = item.Modified,
                Author = item.Author,
                Status = ItemMigrationStatus.InventoryCompleted
            };
            string problem = CheckPath(item, helper, importOptions, string.Empty, out _);
            if (problem == null)
                row.Tags.Add(WarningOrErrorTag.Default);
            else
            {
                row.Status = ItemMigrationStatus.Warning;
                row.Details = problem;
            }
            return row;
        }
    }
}
