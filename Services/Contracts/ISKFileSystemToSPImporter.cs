using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Imports folders and files of the local file system into a SharePoint library.</summary>
    public interface ISKFileSystemToSPImporter : IDisposable
    {
        /// <summary>
        /// Creates the folders and uploads the files of the tree (Url: the path below the chosen
        /// folder, FullUrl: the local path) into the library (or folder) destination at siteUrl,
        /// with their time stamps and author.
        /// </summary>
        Task StartImportFromFsToSP(List<SKFileSystemTree> fileSystemTree, Resource destination, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template);
    }
}
