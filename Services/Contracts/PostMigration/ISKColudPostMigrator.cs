using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Contracts.PostMigration
{
    /// <summary>Checks that the items of a cloud import are in the target library (one report row each).</summary>
    public interface ISKColudPostMigrator : IDisposable
    {
        Task StartCloudPostMigration(List<SKCloudItemInfo> items, Resource target, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template, CloudStorageServices services);
    }
}
