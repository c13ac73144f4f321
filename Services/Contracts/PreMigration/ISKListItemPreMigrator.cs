using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Contracts.PreMigration
{
    /// <summary>Checks, before a content copy, what would happen to each selected item.</summary>
    public interface ISKListItemPreMigrator : IDisposable
    {
        /// <summary>
        /// Reports each selected source item (a folder with what is under it): a warning naming
        /// the item-exists rule when the destination already holds it, a failure when a required
        /// destination column would stay empty, successful (ready to copy) otherwise. Nothing is written.
        /// </summary>
        Task StartPreMigrationCheckForContent(List<string> itemIds, Resource srcList, Resource destList, string srcSiteUrl, string destSiteUrl,
            ContentMigrationTemplateMessage template, string srcViewId);
    }
}
