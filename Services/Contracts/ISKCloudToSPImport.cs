using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Imports the files and folders read from a cloud storage (Box, Dropbox, OneDrive) into a SharePoint library.</summary>
    public interface ISKCloudToSPImport : IDisposable
    {
        /// <summary>
        /// Downloads each file of items through the storage's service in services, then creates the
        /// folders and uploads the files (Url: the path below the chosen folder) into target at siteUrl.
        /// </summary>
        Task StartImportFromCloudToSp(List<SKCloudItemInfo> items, CloudStorage storage, Resource target, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template, CloudStorageServices services);
    }
}
