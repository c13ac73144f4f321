using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Inventory
{
    /// <summary>
    /// Lists the items chosen in a list or library (the content migration screen's items pane) as
    /// inventory rows of the run's report (MigrationConfigPackage.SPInventoryItems).
    /// </summary>
    public interface ISPContentInventory : IDisposable
    {
        /// <summary>
        /// One row an item of itemIds (the items' ID column) of the list: a file with its bytes, a
        /// folder with the items below it and their bytes, a list item; an id the list no longer
        /// holds gets a failed row. viewId names the view the items were picked in.
        /// </summary>
        Task StartInventoryOnContent(List<string> itemIds, Resource list, string siteUrl, SharePointSiteObject nodeType, string viewId, ImportCopyOptionsMessage options);
    }
}
