using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Copies items, folders and files from one SharePoint list or library into another.</summary>
    public interface ISKContentMigrator : IDisposable
    {
        /// <summary>
        /// Copies the items with these ids (a folder with everything under it) from srcList at
        /// srcSiteUrl into destList at destSiteUrl, under the same folder paths, with their values,
        /// versions and (when the template asks) their own permissions. The template's
        /// ItemExisitsCopyBehaviour decides what happens to an item already in the destination.
        /// </summary>
        Task StartContentMigration(List<string> itemIds, ContentMigrationTemplateMessage template, Resource srcList, Resource destList,
            string srcSiteUrl, string destSiteUrl, SharePointSiteObject nodeType, string srcViewId);
    }
}
