using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Connectors.Contracts.Alfresco
{
    /// <summary>
    /// Runs the migration of Alfresco content into a SharePoint list or library; disposing releases
    /// the service's resources.
    /// </summary>
    public interface IAlfrescoContentMigrator : IDisposable
    {
        /// <summary>
        /// Start the Content migration when source is Alfresco (selectedNode object type is node)
        /// </summary>
        /// <param name="selectedNodes"></param>
        /// <param name="sourceConnection"></param>
        /// <param name="sourceFolderUrl"></param>
        /// <param name="CMTemplateMessage"></param>
        /// <param name="destList"></param>
        /// <param name="destFolderUrl"></param>
        /// <param name="importCopyOptionsMessage"></param>
        /// <param name="srcSiteUrl"></param>
        /// <param name="srcSiteName"></param>
        /// <param name="srcFields"></param>
        /// <returns></returns>
        Task StartAlfrescoContentMigration(List<Node> selectedNodes, AlfrescoConnection sourceConnection, string sourceFolderUrl, ContentMigrationTemplateMessage CMTemplateMessage,
            Resource destList, string destFolderUrl,ImportCopyOptionsMessage importCopyOptionsMessage, string srcSiteUrl, string srcSiteName,
            List<SKField> srcFields);
        /// <summary>
        /// Migrates individual Alfresco list items, identified by id, into the destination list.
        /// NodeType tells the migrator what kind of source items these are.
        /// </summary>
        Task StartAlfrescoListItemsMigration(List<string> selectedItemIds, AlfrescoConnection alfrescoConnection, ContentMigrationTemplateMessage CMTemplateMessage,
            Resource destList, string destFolderUrl, string srcSiteUrl, string srcSiteName,
            List<SKField> srcFields,string NodeType);
    }
}
