/*
 * Supports migrating content into SharePoint. It decides whether a source list item already exists
 * in a destination list and applies the configured exists-behaviour, builds destination folder
 * URLs within a length limit, and creates folders and then updates their metadata. It also
 * resolves column mappings and fills default values. Results are written onto the TransferredItem
 * passed in, while the logger, destination connection, current web and migration module come from
 * the shared OMigrationConfigPackage. Folder creation needs its metadata fetched first; it then
 * creates the folder, applies moderation values and applies author values, in that order.
 */
using Cyrenex.SPMigrator.Alfresco;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using System.Collections.Generic;
using System.Xml;
using System.Threading.Tasks;
using System.Linq;
using Cyrenex.SPMigrator.SKModels.PostMigration.FileSystem;
using Cyrenex.SPMigrator.Services.Contracts.Helper;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    /// <summary>
    /// SCContentMigrator class
    /// </summary>
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator
    {
        #region Private Methods

        /// <summary>
        /// This method used to Check if item exists or not
        /// </summary>
        /// <param name="destList">destination List Details</param>
        /// <param name="CMTemplateMessage">ContentMigrationTemplateMessage object</param>
        /// <returns>Boolean</returns>
        private async Task<bool> CheckitemExistances(SKListOrLibrary destList, ContentMigrationTemplateMessage CMTemplateMessage
            , ISKListItemMigrator skListItemMigrator, List<XmlNode> destListItems, SKFieldMappingInfo selectedColumnForExistsBehaviour
            , List<SKKeyValuePair<string, string>> sourceValues, string itemTitle, TransferredItem item)
        {
            ItemInfo destItem;
            // Finds the source value whose key equals the internal name of the first mapped source
            // field. The value is null when the mapping has no source fields or no key matches.
            string srcFieldValue = sourceValues.FirstOrDefault(sv => sv.Key.Equals(selectedColumnForExistsBehaviour.MappedSourceFields?.FirstOrDefault()?.InternalName))?.Value;
            // The lookup runs on a thread-pool thread. The destination attribute name is "ows_"
            // plus the destination field's internal name, so a field Title is matched against the
            // ows_Title attribute of each node.
            destItem = await Task.Run(() =>
               CheckIsItemExistsInDestination(destListItems
                                                   , srcFieldValue
                                                   , selectedColumnForExistsBehaviour.DestField
                                                   , "ows_" + selectedColumnForExistsBehaviour.DestField.InternalName));
            // Becomes false only when the item exists and the behaviour is neither SkipItem nor
            // ReplaceItem; every other path returns true.
            bool migrateItem = true;
            if (destItem is null || !destItem.IsFileExistsInTarget)
            {
                // A null result and a result with IsFileExistsInTarget false are treated alike, as
                // not found.
                OMigrationConfigPackage.Logger.LogInfoMessage("MigrateListItemsByBatch: List Item '" + itemTitle + "' does not Exists in Destination");
            }
            else
            {
                if (CMTemplateMessage.SilentModeActionBehaviour.ItemExisitsCopyBehaviour != ItemExistsCopyBehaviour.SkipItem)
                {
                    if (CMTemplateMessage.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.ReplaceItem)
                    {
                        // MutliItemsMessage is set when more than one destination item matched.
                        // Deletion is tried only for a single match; otherwise the message is
                        // copied to item.Details and nothing is deleted.
                        if (string.IsNullOrEmpty(destItem.MutliItemsMessage))
                        {
                            //Delete the dest item only when the items are single in the target
                            var msg = await skListItemMigrator.DeleteItem(OMigrationConfigPackage.DestinationConnection, OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl, destList, destItem.DestItemID);

                            // The Overwritten warning is written to CSV only when DeleteItem
                            // returns false. migrateItem is already true, so this assignment does
                            // not change the result.
                            if (msg == false)
                            {
                                migrateItem = true;

                                // Notify Item transferred.
                                TransferredItem pItem = item?.CloneObject();
                                // When item is null, CloneObject is never called and no
                                // notification is sent.
                                if (pItem != null)
                                {
                                    pItem.Action = MigrateAction.Overwritten;
                                    pItem.Status = ItemMigrationStatus.Warning;
                                    // The message is formatted with the literal "Name" and the
                                    // item title.
                                    pItem.Details = string.Format(SKMessages.CopyNReplaceDuplicateItemsMsg, "Name", itemTitle);
                                    OMigrationConfigPackage.NotifyItemTransferred(pItem, SaveMode.Csv);
                                }
                            }
                        }
                        else
                        {
                            //Show the error message as the items are duplicate in the target and delete is not allowed to apply
                            item.Details = destItem.MutliItemsMessage;
                        }
                    }
                    else { migrateItem = false; }
                }
            }

            return migrateItem;
        }

        /// <summary>
        /// Matches a source item to destination nodes by exact title and creation time. It returns
        /// an ItemInfo with default values when the title is null or empty, when the list is null
        /// or empty, or when nothing matches.
        /// </summary>
        public ItemInfo CheckIsItemExitsUsingDestItems(string srcItemTitle, string srcCreatedTime, SKListOrLibrary destList, List<XmlNode> destListItems)
        {
            ItemInfo item = new ItemInfo();

            if (string.IsNullOrEmpty(srcItemTitle)) { return item; }

            try
            {
                if (destListItems != null && destListItems.Count > 0)
                {
                    //Added condition to check the created time if it is matching or not to find out correct item to skip
                    var sitems = destListItems.Where(node =>
                    {
                        if (node.Attributes != null)
                        {
                            // Only the ows_Title attribute is compared, and the comparison is
                            // case-sensitive.
                            if (srcItemTitle == node.Attributes["ows_Title"]?.Value)
                            {
                                var srcItemCreatedTime = node.Attributes["ows_Created"]?.Value;
                                // Subtracts the destination creation time from the source creation
                                // time, both in UTC, and requires the result to be under one
                                // second. For example, 10:00:00.5 minus 10:00:00 is 0.5s, which
                                // matches. A missing or unparsable time makes Parse throw inside
                                // ToList; the general catch logs it and the default ItemInfo is
                                // returned.
                                return DateTimeOffset.Parse(srcCreatedTime).UtcDateTime - DateTimeOffset.Parse(srcItemCreatedTime).UtcDateTime < TimeSpan.FromSeconds(1);
                            }
                        }
                        return false;
                    }).ToList();

                    if (sitems.Count > 0)
                    {
                        item.IsFileExistsInTarget = true;

                        // With exactly one match the destination ID and modified date are
                        // returned. With several matches only the multiple-items message is set,
                        // and DestItemID stays unset.
                        if (sitems.Count == 1)
                        {
                            // To Pass on the Dest Item ID if the item is found in the destination
                            var sitem = sitems[0];
                            if (sitem.Attributes != null)
                            {
                                item.DestItemID = sitem.Attributes["ows_ID"]?.Value;
                                item.ModifiedDate = sitem.Attributes["ows_Modified"]?.Value;
                            }
                        }
                        else
                        {
                            item.MutliItemsMessage = MigrationHelper.GetEnumDescription(MigrationItemDetail.MultipleItemsFoundinDestinationwithSameName);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the general catch below does not log it away.
                throw;
            }
            catch (Exception ex)
            {
                OMigrationConfigPackage.Logger.LogException(ex, "CheckIsItemExitsUsingDestItems: While checking src Item " + srcItemTitle + " in the destination list " + destList.Title + ", following exception occurred - ");
            }

            return item;
        }

        /// <summary>
        /// Works out the destination URL, parent path and name for a file-system folder, and
        /// whether the folder may be migrated under urlLimit. It also rewrites the Url and Name of
        /// the folderInfo passed in.
        /// </summary>
        private FsFolderCreationinfo GetFolderCreationInfo(string destFolderUrl, SKFileSystemTree folderInfo, SKListOrLibrary destList, bool isLimitTo256, int urlLimit, ImportCopyOptionsMessage importCopyOptions)
        {
            // Spaces around slashes are trimmed only for the Documents, FileStructure and
            // FileSystem modules, as CanTrimSpaces decides.
            folderInfo.Url = CanTrimSpaces() ? folderInfo.Url.TrimSpacesAroundSlash() : folderInfo.Url;
            folderInfo.Name = CanTrimSpaces() ? folderInfo.Name.TrimSpacesAroundSlash() : folderInfo.Name;
            var folder = new FsFolderCreationinfo()
            {
                FolderName = ReplaceSpecialsymbols(importCopyOptions, folderInfo.Name).Trim("/", false),
                FolderFullUrl = MigrationHelper.UrlCombine(destFolderUrl, ReplaceSpecialsymbols(importCopyOptions, folderInfo.Url)),
                CanMigrate = true
            };
            // The limit check uses the absolute path of destFolderUrl combined with the raw
            // folderInfo.Url, before special symbols are replaced.
            var parentFolderValue = MigrationHelper.GetAbsoultePathFromUrl(destFolderUrl, DecodeType.DecodeDestination);
            if (MigrationHelper.UrlCombine(parentFolderValue, folderInfo.Url).Length <= urlLimit)
            {
                var folderPath = ReplaceSpecialsymbols(importCopyOptions, folderInfo.Url) ?? "";
                // FolderPathToMigrate is everything before the last '/'. For example,
                // "sites/a/Docs/x/y" gives "sites/a/Docs/x", and a URL with no slash gives an
                // empty string.
                folder.FolderFullUrl = MigrationHelper.UrlCombine(destFolderUrl, folderPath).Trim('/');
                folder.FolderPathToMigrate = folder.FolderFullUrl.LastIndexOf('/') > -1
                    ? folder.FolderFullUrl.Substring(0, folder.FolderFullUrl.LastIndexOf('/'))
                    : string.Empty;
            }
            else if (isLimitTo256)
            {
                // When the path is too long and isLimitTo256 is set, the folder is placed directly
                // under the list root as site URL plus list URL plus folder name.
                // IsFolderUrlLimited records this.
                folder.FolderFullUrl = MigrationHelper.UrlCombine(MigrationHelper.UrlCombine(OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl, destList.Url), folder.FolderName);
                folder.FolderPathToMigrate = MigrationHelper.UrlCombine(OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl, destList.Url);
                folder.IsFolderUrlLimited = true;
            }
            else
            {
                // The folder is marked not migratable, and FolderFullUrl keeps the value set in
                // the initializer.
                folder.CanMigrate = false;
            }

            if (folder.CanMigrate)
            {
                // Removes the site URL to get a relative path, renames a restricted segment
                // directly under the list root, then puts the site URL back. The same is done for
                // the parent path.
                folder.FolderFullUrl = SKHelper.UrlCombine(destList.SiteUrl, UpdateRootFolderRestrictedEndFragments(folder.FolderFullUrl.Replace(destList.SiteUrl, string.Empty), destList.Url));
                folder.FolderPathToMigrate = SKHelper.UrlCombine(destList.SiteUrl, UpdateRootFolderRestrictedEndFragments(folder.FolderPathToMigrate.Replace(destList.SiteUrl, string.Empty), destList.Url));
                // A folder named like SKConstant.Forms gets a trailing underscore when its full
                // URL already holds the renamed segment, so the name matches the path.
                folder.FolderName = folder.FolderName.EqualInvariant(SKConstant.Forms) && folder.FolderFullUrl.Contains($"{folder.FolderName}_") ? folder.FolderName + "_" : folder.FolderName;
            }
            // Runs even when CanMigrate is false. It replaces the domain part of the site URL in
            // FolderFullUrl with "/".
            folder.AbsoluteFolderFullUrl = SKHelper.Replace(folder.FolderFullUrl, SKHelper.GetDomianUrl(destList.SiteUrl), "/", false, true);

            return folder;
        }

        private bool CanTrimSpaces()
            => OMigrationConfigPackage.MigrationModule == MigrationModule.Documents
            || OMigrationConfigPackage.MigrationModule == MigrationModule.FileStructure
            || OMigrationConfigPackage.MigrationModule == MigrationModule.FileSystem;

        /// <summary>
        /// Appends "_" to a segment equal to SKConstant.Forms only when that segment sits at the
        /// index equal to the number of segments in the list root URL. For a one-segment root
        /// "Lib", "Lib/X/a" with X equal to the constant becomes "Lib/X_/a". Splitting drops empty
        /// entries, so leading, trailing and doubled slashes are lost in the result.
        /// </summary>
        private static string UpdateRootFolderRestrictedEndFragments(string url, string listRootFolderUrl)
        {
            // Returns the URL unchanged when it is null or empty, or when its lower-cased form
            // does not contain the constant.
            if (string.IsNullOrEmpty(url) || !url.ToLower().Contains(SKConstant.Forms))
            {
                return url;
            }
            var rootFoldersIndividualValues = listRootFolderUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var destUrlIndividualValues = url.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> urlPath = new List<string>();
            int i = 0;
            foreach (var urlValue in destUrlIndividualValues)
            {
                var value = SKConstant.Forms.EqualInvariant(urlValue);
                urlPath.Add((value && rootFoldersIndividualValues.Length == i) ? urlValue + "_" : urlValue);
                i++;
            }
            return string.Join("/", urlPath);
        }

        private void RenameFile(FsFileCreationInfo fileCreationInfo, string spSiteRelativeUrl)
        {
            // The new name is four random characters plus the original extension.
            // DestFileUrlFromLibrary must contain a '/'; otherwise LastIndexOf returns -1 and
            // Substring throws.
            fileCreationInfo.RandomFileName = MigrationHelper.RandomString(4) + fileCreationInfo.FileExtension;
            fileCreationInfo.DestFileUrlFromLibrary = MigrationHelper.UrlCombine(fileCreationInfo.DestFileUrlFromLibrary.Substring(0, fileCreationInfo.DestFileUrlFromLibrary.LastIndexOf('/')), fileCreationInfo.RandomFileName);
            fileCreationInfo.AbsoluteDestFileUrl = MigrationHelper.UrlCombine(spSiteRelativeUrl, fileCreationInfo.DestFileUrlFromLibrary);
            fileCreationInfo.IsFileRenamed = true;
        }

        /// <summary>
        /// Creates one folder and returns its item ID. It returns 0 when the folder already exists,
        /// when the name is too long, or when creation cannot be confirmed. The outcome is recorded
        /// on item.
        /// </summary>
        public async Task<int> CreateFolder(TransferredItem item, SKFileSystemTree skfolder, string spfolderExistsPath, string spfolderPath, string folderName, SKImportToSpResource importToSpResource)
        {
            List<SKListItemFieldInfo> fieldValues = new List<SKListItemFieldInfo>();
            var authorValues = new List<SKListItemFieldInfo>();
            var moderationValues = new List<SKListItemFieldInfo>();
            int itemId = default(int);

            #region We need to fetch the Values for Metadata and reuse it when we Update the folder

            // Metadata is gathered only when the template has column mappings and the destination
            // fields are known. Otherwise all three lists stay empty and the folder is created
            // without metadata.
            if (importToSpResource.MigrationTemplate?.ColumnMappings != null && importToSpResource.DestListFields != null)
            {
                using (var migrationHelper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>())
                {
                    var metadata = await GetItemMetaData(importToSpResource, skfolder);

                    authorValues.AddRange(metadata.AuthorTimeStamps);
                    fieldValues.AddRange(metadata.FieldValues);
                    moderationValues.AddRange(metadata.ModerationValues);
                }
            }
            #endregion

            #region Migrating the Folder to SharePoint using CSOM
            ItemInfo destItemExists;

            using (var listFileHelper = MigrationBaseFactory.GetInstance<ISKListFileHelper>())
            {
                // Existence is checked at spfolderExistsPath, which may differ from spfolderPath,
                // the path the folder is created under.
                destItemExists = await listFileHelper.CheckIsImportedItemExists(spfolderExistsPath, OMigrationConfigPackage.DestinationConnection, importToSpResource.DestList.SiteUrl);
            }

            if (!destItemExists.IsFileExistsInTarget)
            {
                // The name-length limit is O365FolderNameLimit for the Online and Dev versions and
                // OnpremFolderNameLimit for every other version.
                var folderNameLimit = OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.Online || OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.Dev ? SKConstant.O365FolderNameLimit : SKConstant.OnpremFolderNameLimit;
                if (folderName.Length > folderNameLimit)
                {
                    item.Action = MigrateAction.Skip;
                    item.Status = ItemMigrationStatus.Failure;
                    item.Details = $"Folder name must be equal to or less than {folderNameLimit} characters";
                    OMigrationConfigPackage.Logger.LogError("CreateFolder: While Creating folder " + item.Title + " follwoing exception occurred - " + item.Details);
                    // Nothing is created in this case; itemId is still 0.
                    return itemId;
                }
                OMigrationConfigPackage.Logger.LogInfoMessage("CreateFolder: Importing(Creation) the Folder '" + folderName + "' to SharePoint using CSOM Started (CreateOrUpdateFolder)");
                using (var listFolderMigrator = MigrationBaseFactory.GetInstance<ISKListFolderMigrator>())
                {
                    // The first call creates the folder with item ID 0 and overWriteVersionLog 1,
                    // using the mapped field values.
                    itemId = await listFolderMigrator.CreateOrUpdateFolder(fieldValues, importToSpResource.DestList, folderName, spfolderPath, 0, importToSpResource.DestList.SiteUrl, skipNewVersion: false, overWriteVersionLog: 1);
                    OMigrationConfigPackage.Logger.LogInfoMessage("CreateFolder: Importing(Creation) the Folder '" + folderName + "' to SharePoint using CSOM Completed (CreateOrUpdateFolder)");

                    // If we have Moderation Information then we Update the item once again
                    if (moderationValues.Count > 0 && itemId > 0)
                    {
                        if (moderationValues.Any(m => !string.IsNullOrEmpty(m.Value)))
                        {
                            // The update reuses the returned ID. It runs only when creation
                            // returned a positive ID and at least one moderation value is
                            // non-empty, and it passes skipSystemUpdate true.
                            itemId = await listFolderMigrator.CreateOrUpdateFolder(moderationValues, importToSpResource.DestList, folderName, spfolderPath, itemId, importToSpResource.DestList.SiteUrl, skipNewVersion: false, overWriteVersionLog: 0, skipSystemUpdate: true);
                        }
                    }

                    if (authorValues.Count > 0 && itemId > 0)
                    {
                        if (authorValues.Any(m => !string.IsNullOrEmpty(m.Value)))
                        {
                            // Author and timestamp values are applied last, under the same
                            // conditions, with isAuthorUpdate set.
                            itemId = await listFolderMigrator.CreateOrUpdateFolder(authorValues, importToSpResource.DestList, folderName, spfolderPath, itemId, importToSpResource.DestList.SiteUrl, skipNewVersion: false, overWriteVersionLog: 0, skipSystemUpdate: false, isAuthorUpdate: true);
                        }
                    }
                }

                // Action is Added even when the checks below end in failure.
                item.Action = MigrateAction.Added;

                if (itemId > 0)
                {
                    item.Status = ItemMigrationStatus.Success;
                    item.Details = "Folder Created Successfully";
                }
                else
                {
                    using (var listFileHelper = MigrationBaseFactory.GetInstance<ISKListFileHelper>())
                    {
                        // When no positive ID came back, the folder is read again by URL to
                        // confirm it exists. If found, its ows_ID becomes the result, or 0 when
                        // that value is empty.
                        var nodeData = await Task.Run(() => listFileHelper.GetFileByUrl(OMigrationConfigPackage.DestinationConnection, spfolderExistsPath, importToSpResource.DestList, importToSpResource.DestListFields, true));
                        if (nodeData?.Attributes == null)
                        {
                            item.Status = ItemMigrationStatus.Failure;
                            item.Details = "Unable to create the folder in the target";
                            OMigrationConfigPackage.Logger.LogError("CreateFolder: Unable to create the folder '" + folderName + "' in the target");
                        }
                        else
                        {
                            item.Status = ItemMigrationStatus.Success;
                            item.Details = "Folder Created Successfully";
                            itemId = string.IsNullOrEmpty(nodeData.Attributes["ows_ID"]?.Value) ? 0 : Convert.ToInt32(nodeData.Attributes["ows_ID"]?.Value);
                        }
                    }
                }
            }
            else
            {
                // Skip Migration. If Folder exists in the destination
                item.Action = MigrateAction.Skip;
                // An existing folder is skipped without any update, and 0 is returned.
                item.Status = ItemMigrationStatus.Skipped;
                item.Details = "Folder already exists with Name \"" + folderName + "\"";
                OMigrationConfigPackage.Logger.LogInfoMessage("CreateFolder: " + item.Details);
            }
            #endregion


            return itemId;
        }

        /// <summary>
        /// Runs FetchListItemMetaData on a thread-pool thread to fill a new FileMetadata from the
        /// column mappings, destination list data and template defaults. MigrationTemplate and its
        /// ContentMigrationTemplate must not be null. The helper is disposed only after the awaited
        /// call completes.
        /// </summary>
        private async Task<FileMetadata> GetItemMetaData(SKImportToSpResource importToSpResource, SKFileSystemTree file, string srcSiteUrl = default(string), string srcSiteName = default(string), bool createFieldIndestination = false
            , FileVersionInfo fileVersion = null)
        {
            using (var listFileHelper = MigrationBaseFactory.GetInstance<ISKListFileHelper>())
            {
                var fileMetadata = new FileMetadata();
                return await Task.Run(() => listFileHelper.FetchListItemMetaData(fileMetadata, importToSpResource.Fscrawler, importToSpResource.MigrationTemplate.ColumnMappings, importToSpResource.DestList,
                    importToSpResource.DestLibraryItems, importToSpResource.DestListExpando, createFieldIndestination, file, srcSiteUrl, srcSiteName,
                    importToSpResource.MigrationTemplate.ContentMigrationTemplate.DefaultValues, fileVersion));
            }
        }

        /// <summary>
        /// Looks for a mapping whose destination field has the same type as keyNode, comparing
        /// case-insensitively. It matches by internal name first, then by Id, then by display name.
        /// It returns an empty SKFieldMappingInfo, never null, for a null or empty list, a null key
        /// or no match.
        /// </summary>
        public SKFieldMappingInfo GetMappedColumnByKey(List<SKFieldMappingInfo> columnMapping, SKField keyNode)
        {
            if (columnMapping == null || columnMapping.Count == 0 || keyNode is null)
            {
                return new SKFieldMappingInfo();
            }

            var skFieldMappingInfo = columnMapping.FirstOrDefault(cm => cm.DestField.FieldTypeAsString.Equals(keyNode.FieldTypeAsString, StringComparison.InvariantCultureIgnoreCase) && cm.DestField.InternalName.Equals(keyNode.InternalName, StringComparison.InvariantCultureIgnoreCase));

            if (skFieldMappingInfo?.DestField == null)
            {
                skFieldMappingInfo = columnMapping.FirstOrDefault(cm => cm.DestField.FieldTypeAsString.Equals(keyNode.FieldTypeAsString, StringComparison.InvariantCultureIgnoreCase) && cm.DestField.Id == keyNode.Id);
            }

            if (skFieldMappingInfo?.DestField == null)
            {
                skFieldMappingInfo = columnMapping.FirstOrDefault(cm => cm.DestField.FieldTypeAsString.Equals(keyNode.FieldTypeAsString, StringComparison.InvariantCultureIgnoreCase) && cm.DestField.DisplayName.Equals(keyNode.DisplayName, StringComparison.InvariantCultureIgnoreCase));
            }

            return skFieldMappingInfo ?? new SKFieldMappingInfo();
        }

        /// <summary>
        /// Applies a default value, keyed by the destination field's internal name, to the given
        /// list and returns that same list. Existing non-empty values are left alone.
        /// </summary>
        public List<SKListItemFieldInfo> PopulateRequiredValues(SKField destField, List<SKListItemFieldInfo> fieldValues, Dictionary<string, string> nameDefaultValues)
        {
            if (destField is null)
            {
                return fieldValues;
            }
            var nameValue = nameDefaultValues.FirstOrDefault(nd => nd.Key.EqualsInvariantNullCompatible(destField.InternalName));
            // A default KeyValuePair has a null Key, which means no default exists for this field.
            if (nameValue.Key != null)
            {
                var nameField = fieldValues.FirstOrDefault(fldVal => fldVal.Name.EqualsInvariantNullCompatible(nameValue.Key));
                if (nameField != null)
                {
                    // An existing entry gets the default only when its value is null or empty.
                    if (string.IsNullOrEmpty(nameField.Value))
                    {
                        nameField.Value = nameValue.Value;
                    }
                }
                else
                {
                    // When no entry exists, one is added with the field's type string used for
                    // both type arguments.
                    nameField = new SKListItemFieldInfo(destField.InternalName, destField.FieldTypeAsString, destField.FieldTypeAsString, nameValue.Value);
                    fieldValues.Add(nameField);
                }
            }

            return fieldValues;
        }
        #endregion
    }
}
