using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Inventory
{
    /// <summary>
    /// Lists the files and folders read from the local file system (the import screen's tree) as
    /// inventory rows of the run's report (MigrationConfigPackage.InventoryItems).
    /// </summary>
    public interface ISKFileSystemInventory : IDisposable
    {
        /// <summary>
        /// One row an item of the tree: a file with its bytes, a folder with the items and bytes below
        /// it; a name SharePoint refuses (when the options do not replace it) or a path past the URL
        /// length limit makes the row a warning.
        /// </summary>
        Task StartPrepareFileSystemInventoryData(List<SKFileSystemTree> fileSystemTree, ImportCopyOptionsMessage importOptions);
    }
}
