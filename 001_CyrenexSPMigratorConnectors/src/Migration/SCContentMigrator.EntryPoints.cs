using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator
    {
        public SCContentMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// Start Content migration: the folders first, level by level, so that every file finds its
        /// parent folder in the destination, then the files with their versions.
        /// </summary>
        public async Task StartContentMigration(Tuple<List<SCFolder>, List<SCFile>> itemsToMigrate, SKListOrLibrary destList,
            string destFolderUrl, ContentMigrationTemplateMessage CMTemplateMessage, ImportCopyOptionsMessage importOptions,
            string srcSiteUrl, string srcSitename, List<SKField> srcFields)
        {
            // One resource describes the destination for every folder and file of the run; Folders
            // lets IsParentFolderExists find a file's parent among the source folders.
            var cloudResource = new SKCloudResource
            {
                DestList = destList,
                MigrationTemplate = CMTemplateMessage,
                ImportOptions = importOptions ?? new ImportCopyOptionsMessage(),
                DestListFields = CMTemplateMessage.ColumnMappings?.Where(m => m.DestField != null).Select(m => m.DestField).ToList(),
                Folders = itemsToMigrate.Item1.Select(f => new SKFileSystemTree { ID = f.Id, Url = f.Url, Name = f.Name }).ToList()
            };
            await MigrateFolders(itemsToMigrate.Item1, destList, destFolderUrl, CMTemplateMessage, cloudResource, srcSiteUrl, srcSitename);
            // MigrateFolders and MigrateFiles log a cancellation and return; the caller learns of it here.
            OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
            await MigrateFiles(itemsToMigrate.Item2, destList, destFolderUrl, cloudResource, srcSiteUrl, srcSitename, itemsToMigrate.Item1);
            OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Each row of listItemsTable becomes one item of destList, its columns mapped to destination
        /// fields by the template's column mappings, and one report row.
        /// </summary>
        public async Task MigreateListItems(DataTable listItemsTable, SKListOrLibrary destList,
            ContentMigrationTemplateMessage CMTemplateMessage, string destFolderUrl, string srcSiteUrl,
            string srcSitename, List<SKField> srcFields, string nodeType)
        {
            var columnMappings = (CMTemplateMessage.FileSystemColumnMappings ?? new List<SKFieldMappingInfo>())
                .Where(m => m.DestField != null && m.MappedSourceFields?.Count > 0).ToList();
            var defaultValues = CMTemplateMessage.ContentMigrationTemplate?.DefaultValues ?? new Dictionary<string, string>();
            // The column whose value recognises an item already in the destination.
            SKFieldMappingInfo existanceCheckColumn = columnMappings.Count > 0 ? GetExistanceCheckCoumn(CMTemplateMessage, srcSiteUrl, srcSitename, destList) : null;
            using var listItemMigrator = MigrationBaseFactory.GetInstance<ISKListItemMigrator>();
            List<XmlNode> destListItems = await listItemMigrator.GetListItems(OMigrationConfigPackage.DestinationConnection, destList.SiteUrl, destList);
            foreach (DataRow row in listItemsTable.Rows)
            {
                var sourceValues = listItemsTable.Columns.Cast<DataColumn>()
                    .Select(c => new SKKeyValuePair<string, string> { Key = c.ColumnName, Value = Convert.ToString(row[c]) }).ToList();
                // Source value of each mapped destination field, by the first mapped source column.
                var fieldValues = columnMappings.Select(m => new SKListItemFieldInfo(m.DestField.InternalName, m.DestField.FieldTypeAsString, m.DestField.FieldTypeAsString,
                    sourceValues.FirstOrDefault(v => v.Key == m.MappedSourceFields[0].InternalName)?.Value)).ToList();
                string itemTitle = fieldValues.FirstOrDefault(f => f.Name == "Title")?.Value ?? Convert.ToString(row[0]);
                var item = MigrationHelper.CreateItemDetails(itemTitle, SKConstant.SiteObjectTypes[SharePointSiteObject.Content], SharePointSiteObject.Content, OMigrationConfigPackage,
                    srcSiteUrl, destList.SiteUrl, null, destList.Id, string.Empty, destList.Url, string.Empty, OMigrationConfigPackage.CurrentDestinationWeb?.WebId);
                item.SourceSiteName = srcSitename;
                OMigrationConfigPackage.NotifyItemTransferred(item, SaveMode.INSERT);
                try
                {
                    OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                    bool migrateItem = existanceCheckColumn?.DestField == null
                        || await CheckitemExistances(destList, CMTemplateMessage, listItemMigrator, destListItems, existanceCheckColumn, sourceValues, itemTitle, item);
                    // CheckitemExistances leaves SkipItem to its caller: an item whose behaviour column
                    // value is already in the destination is skipped.
                    if (migrateItem && existanceCheckColumn?.DestField != null && CMTemplateMessage.SilentModeActionBehaviour?.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.SkipItem)
                    {
                        string srcValue = sourceValues.FirstOrDefault(v => v.Key == existanceCheckColumn.MappedSourceFields[0].InternalName)?.Value;
                        migrateItem = !CheckIsItemExistsInDestination(destListItems, srcValue, existanceCheckColumn.DestField, "ows_" + existanceCheckColumn.DestField.InternalName).IsFileExistsInTarget;
                    }
                    if (!migrateItem)
                    {
                        MigrationHelper.ItemSkipInitializer(itemTitle, SharePointSiteObject.Content, destList.Title, item);
                        continue;
                    }
                    foreach (var mapping in columnMappings)
                    {
                        fieldValues = PopulateRequiredValues(mapping.DestField, fieldValues, defaultValues);
                    }
                    SetModifiedAndCreatedValues(fieldValues);
                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigreateListItems: Creating the {nodeType} item '{itemTitle}' in the List '{destList.Title}'");
                    int itemId = await listItemMigrator.CreateOrUpdateItem(OMigrationConfigPackage.DestinationConnection, destList.SiteUrl, destList, fieldValues);
                    if (itemId > 0)
                    {
                        MigrationHelper.ItemSuccessInitializer(item);
                    }
                    else
                    {
                        MigrationHelper.ItemErrorStatusInitializer(item, $"Unable to create the item '{itemTitle}' in the list '{destList.Title}'");
                    }
                }
                catch (OperationCanceledException)
                {
                    MigrationHelper.ItemAbortStatusInitializer(item);
                    throw;
                }
                catch (Exception ex)
                {
                    OMigrationConfigPackage.Logger.LogException(ex, $"MigreateListItems: While migrating the item '{itemTitle}', following exception occurred: ");
                    MigrationHelper.ItemErrorStatusInitializer(item, ex.Message);
                }
                finally
                {
                    OMigrationConfigPackage.NotifyItemTransferred(item, SaveMode.UPDATE);
                }
            }
        }

        /// <summary>
        /// Migrates one file's version group and finalises its report row. MigrateFileInTasks returns
        /// null on an unexpected exception; the file then counts as not migrated, so PrepareFileTasks
        /// leaves it out of later passes.
        /// </summary>
        private async Task<MigratedItemInfo> FileVersionsMigration(List<FileVersionInfo> fileVersions, IList<SCFile> batchFiles, SKListOrLibrary destList,
            SKCloudResource cloudResource, string srcSiteUrl, string destSiteUrl, Dictionary<TransferredItem, string> reportItems)
        {
            return await MigrateFileInTasks(fileVersions, batchFiles, destList, cloudResource, srcSiteUrl, destSiteUrl, reportItems)
                ?? new MigratedItemInfo { AlfrescoSrcItemID = fileVersions[0].FileId, IsMigrated = false };
        }

        /// <summary>
        /// Looks the file up at its destination path; null when it is not in the target. The modified
        /// time of the destination item is the source's, as migration stamps it.
        /// </summary>
        private async Task<FileInfoViaModifiedDate> GetFileInfoViaModifiedDate(SCFile file, string destListTitle, Connection connection)
        {
            string siteUrl = OMigrationConfigPackage.CurrentDestinationWeb?.SiteUrl;
            ItemInfo destItem;
            using (var listFileHelper = MigrationBaseFactory.GetInstance<ISKListFileHelper>())
            {
                destItem = await listFileHelper.CheckIsImportedItemExists(file.DestPath, connection, siteUrl);
            }
            if (destItem == null || !destItem.IsFileExistsInTarget)
            {
                return null;
            }
            using var listFileMigrator = MigrationBaseFactory.GetInstance<ISKListFileMigrator>();
            int destinationVersion = await listFileMigrator.GetListItemVersion(connection, siteUrl, file.DestPath, new SKListOrLibrary { Title = destListTitle, SiteUrl = siteUrl });
            return new FileInfoViaModifiedDate
            {
                IsFileExistsInTarget = true,
                DestinationVersion = destinationVersion,
                // SharePoint numbers a version major * 512 + minor.
                FileVersionInSource = double.Parse($"{destinationVersion / 512}.{destinationVersion % 512}", CultureInfo.InvariantCulture),
                ItemModifiedTimeInSource = DateTimeOffset.TryParse(destItem.ModifiedDate, out var modified) ? modified.UtcDateTime : DateTime.MinValue
            };
        }
    }
}
