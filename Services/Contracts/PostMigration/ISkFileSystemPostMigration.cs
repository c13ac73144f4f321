using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Contracts.PostMigration
{
    /// <summary>Checks that the items of a file system import are in the target library (one report row each).</summary>
    public interface ISkFileSystemPostMigration : IDisposable
    {
        Task StartFileSystemPostMigration(List<SKFileSystemTree> fileSystemTree, Resource destination, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template);
    }
}
