using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.PostMigration
{
    /// <summary>Checks, after a content copy, that the selected source items are in the destination list.</summary>
    public interface ISKContentPostMigrator : IDisposable
    {
        /// <summary>
        /// Reports each source item: successful when the destination list holds it (a file or
        /// folder at the same path below the list, a plain item with the same title among
        /// destItemIds, or among all items when none are given), failed otherwise.
        /// </summary>
        Task StartPostMigrationCheckForContent(List<string> srcItemIds, List<string> destItemIds, Resource srcList, Resource destList,
            string srcSiteUrl, string destSiteUrl, SharePointSiteObject nodeType, string srcViewId, string destViewId);
    }
}
