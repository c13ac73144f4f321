/*
 * Creates a folder, or updates an existing folder item, in a destination list, writes the given
 * field values onto it and returns the folder's item id. Failures do not reach the caller: 0 means
 * no folder, both when the item is absent and when an exception occurs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Creates folders in a destination list and writes their values.</summary>
    public class SKListFolderMigrator : SharePointServiceBase, ISKListFolderMigrator
    {
        public SKListFolderMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task<int> CreateOrUpdateFolder(List<SKListItemFieldInfo> fieldValues, SKListOrLibrary destList, string folderName, string folderPath, int itemId,
            string siteUrl, bool skipNewVersion = false, int overWriteVersionLog = 0, bool skipSystemUpdate = false, bool isAuthorUpdate = false)
        {
            try
            {
                var web = Web(null, string.IsNullOrEmpty(siteUrl) ? destList.SiteUrl : siteUrl);
                var list = SharePointRequest.List(web, destList);
                // An itemId of 0 means a new folder named folderName under folderPath. Any other
                // value loads the existing item with that id.
                var folder = itemId == 0 ? list.AddFolder(folderPath, folderName) : list.GetItemById(itemId);
                if (folder == null)
                    return Task.FromResult(0);
                // The given values are mapped to the list's server values before they are set on
                // the folder.
                folder.SetValues(SharePointRequest.ServerValues(list, fieldValues));
                return Task.FromResult(folder.Id);
            }
            catch (Exception ex)
            {
                // The exception is logged with the folder's name and path, and 0 is returned, as
                // for a missing item.
                Logger?.LogException(ex, $"CreateOrUpdateFolder: While creating or updating folder '{folderName}' in '{folderPath}', following exception occurred: ");
                return Task.FromResult(0);
            }
        }
    }
}
