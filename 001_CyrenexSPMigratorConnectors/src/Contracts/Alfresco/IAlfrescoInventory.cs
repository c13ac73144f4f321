using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.MessageType;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Connectors.Contracts.Alfresco
{
    /// <summary>
    /// Builds the set of Alfresco nodes to migrate before migration starts; disposable so callers
    /// can release it with using.
    /// </summary>
    public interface IAlfrescoInventory : IDisposable
    {
        /// <summary>
        /// Computes inventory for items to be imported from Alfresco
        /// </summary>
        /// <param name="selectedNodes"></param>
        /// <param name="sourceConnection"></param>
        /// <param name="importCopyOptionsMessage"></param>
        /// <returns></returns>
        Task<List<Node>> StartAlfrescoInventory(List<Node> selectedNodes, AlfrescoConnection sourceConnection, ImportCopyOptionsMessage importCopyOptionsMessage);

        /// <summary>
        /// Builds the inventory for chosen list items by id; each returned node carries a list item
        /// path built from srcSiteUrl and srcSiteName.
        /// </summary>
        Task<List<Node>> StartListAlfrescoInventory(List<string> selectedItemIds,AlfrescoConnection alfrescoConnection, string srcSiteUrl, string srcSiteName);
    }
}
