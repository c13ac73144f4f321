using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Contracts.PreMigration
{
    /// <summary>Tells, item by item, what an import of local files and folders into a library would do, without writing anything.</summary>
    public interface ISKFileSystemToSpPreMigrator : IDisposable
    {
        /// <summary>
        /// One report row and one inventory row an item of the tree, placed as the importer
        /// (ISKFileSystemToSPImporter) would place it in destination at siteUrl.
        /// </summary>
        Task FSToSPPreMigrationCheck(List<SKFileSystemTree> fileSystemTree, Resource destination, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template);
    }
}
