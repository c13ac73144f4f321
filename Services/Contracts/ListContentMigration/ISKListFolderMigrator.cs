using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.ListContentMigration
{
    /// <summary>Creates folders in a destination list and writes their values.</summary>
    public interface ISKListFolderMigrator : IDisposable
    {
        /// <summary>
        /// With itemId 0, creates folder folderName in the folder folderPath and writes the values;
        /// otherwise writes the values on the folder item itemId. isAuthorUpdate writes author and
        /// time stamps; skipSystemUpdate false keeps the modified stamp as given. Returns the
        /// folder's item id, or 0 when it could not be created.
        /// </summary>
        Task<int> CreateOrUpdateFolder(List<SKListItemFieldInfo> fieldValues, SKListOrLibrary destList, string folderName, string folderPath, int itemId,
            string siteUrl, bool skipNewVersion = false, int overWriteVersionLog = 0, bool skipSystemUpdate = false, bool isAuthorUpdate = false);
    }
}
