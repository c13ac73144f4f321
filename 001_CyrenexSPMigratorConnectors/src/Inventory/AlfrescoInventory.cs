/*
 * Builds a flat inventory list of Alfresco nodes for migration, either by walking the selected
 * nodes and every folder beneath them or by fetching metadata for list item ids. Both public
 * methods only delegate to private workers. Each worker gets an IAlfrescoService from the factory
 * and sets its token from OMigrationConfigPackage.AlfrescoConnection. The folder walk shares one
 * list through its recursion, so parents come before their children. Selected roots are flagged
 * IsSelectedResource true and descendants false.
 */
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;

using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts.Alfresco;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.SKModels.MessageType;
using System.Collections.Generic;
using System;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.SKModels;
using System.Linq;
using System.Web;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Connectors.Inventory
{
    public class AlfrescoInventory : SKMigratorBase, IAlfrescoInventory
    {
        public AlfrescoInventory(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task<List<Node>> StartAlfrescoInventory(List<Node> selectedNodes, AlfrescoConnection sourceConnection, ImportCopyOptionsMessage importCopyOptionsMessage)
        {
            return await StartAlfrescoContentInventory(selectedNodes, sourceConnection);
        }

        public async Task<List<Node>> StartListAlfrescoInventory(List<string> selectedItemIds, AlfrescoConnection alfrescoConnection,string srcSiteUrl,string srcSiteName)
        {
            return await StartAlfrescoListItemInventory(selectedItemIds, alfrescoConnection, srcSiteUrl, srcSiteName);
        }
        /// <summary>
        /// The result is in depth-first pre-order: each selected node is followed by all of its
        /// descendants before the next selected node, e.g. selected [A (folder holding b), C] gives
        /// [A, b, C].
        /// </summary>
        private async Task<List<Node>> StartAlfrescoContentInventory(List<Node> selectedNodes, AlfrescoConnection sourceConnection)
        {
            OMigrationConfigPackage.Logger.LogInfoMessage($"StartAlfrescoContentInventory : Fetching nodes started");
            List<Node> nodes = new List<Node>();
            try
            {
                using (IAlfrescoService alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>())
                {
                    // The token comes from the configuration package's connection;
                    // sourceConnection is used here only for SiteUrl when building ItemPath.
                    alfrescoService.Token = await alfrescoService.InitializeAccessToken(OMigrationConfigPackage.AlfrescoConnection);
                    #region Start Alfresco Content Inventory
                    foreach (Node node in selectedNodes)
                    {
                        // The node is added before its children are fetched, which keeps the list
                        // parent-first.
                        nodes.Add(node);
                        Path parentNodePath;
                        if (node.Parent != null)
                        {
                            parentNodePath = node.Parent.Path;
                            // A node whose path name differs from its parent's path name plus "/"
                            // plus the parent's name lives somewhere else and is flagged as a
                            // shortcut, e.g. parent path "/Sites" and parent "docs" expect
                            // "/Sites/docs". The two link node types are flagged whatever their
                            // paths.
                            string ParentPath = parentNodePath.Name + "/" + node.Parent.Name;
                            // A null path name becomes empty, which can never equal ParentPath
                            // because ParentPath always holds at least "/", so such a node is
                            // flagged.
                            string NodePath = node.Path.Name ?? "";
                            if (!ParentPath.Equals(NodePath) || node.NodeType.Equals("app:filelink") || node.NodeType.Equals("app:folderlink"))
                            {
                                node.IsShortCut = true;
                            }
                        }
                        // SiteUrl loses trailing slashes before the path and name are appended,
                        // e.g. "srv/" with path "/Sites/x" and name "a.txt" gives
                        // "srv/Sites/x/a.txt"; a null Path leaves the middle segment empty.
                        node.ItemPath = sourceConnection.SiteUrl.TrimEnd('/') + node.Path?.Name + "/" + node.Name;
                        node.IsSelectedResource = true;
                        // Folder-typed nodes and any node without ContentInfo are treated as
                        // containers and walked; ItemsCount holds only their direct child count.
                        if (node.NodeType.Equals("cm:folder") || node.ContentInfo is null)
                        {
                            node.ItemsCount = await GetFolderItems(sourceConnection, node, nodes);
                        }
                    }
                    #endregion
                }
                OMigrationConfigPackage.Logger.LogInfoMessage($"StartAlfrescoContentInventory : Nodes are retrieved successfully.");
                return nodes;
            }
            catch (OperationCanceledException)
            {
                OMigrationConfigPackage.Logger.LogError($"StartAlfrescoContentInventory: Operation Cancelled by User");
                throw;
            }
            catch (Exception ex)
            {
                // On failure the exception is rethrown, so callers never get a partial inventory.
                OMigrationConfigPackage.Logger.LogException(ex, $"StartAlfrescoContentInventory : Error Occured ");
                throw;
            }

        }
        /// <summary>
        /// Fetches the folder's direct children, appends each to the shared list with the same
        /// shortcut and ItemPath rules, and recurses into sub-containers. It returns the direct
        /// child count, not the total number of descendants.
        /// </summary>
        private async Task<int> GetFolderItems(AlfrescoConnection sourceConnection, Node folderNode, List<Node> nodes)
        {
            try
            {
                int count = 0;

                // Each folder level opens its own service and token, so nesting depth sets how
                // many services are open at once; each is disposed as the recursion unwinds.
                using (IAlfrescoService alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>())
                {
                    alfrescoService.Token = await alfrescoService.InitializeAccessToken(OMigrationConfigPackage.AlfrescoConnection);
                    IEnumerable<Node> NodeChildrens = await alfrescoService.GetNodeChildrens(folderNode);
                    // A null result gives a count of 0.
                    count = NodeChildrens?.Count() ?? 0;
                    if (NodeChildrens != null)
                    {
                        foreach (Node node in NodeChildrens)
                        {
                            nodes.Add(node);
                            Path parentNodePath;
                            if (node.Parent != null)
                            {
                                parentNodePath = node.Parent.Path;
                                string ParentPath = parentNodePath.Name + "/" + node.Parent.Name;
                                string NodePath = node.Path.Name ?? "";
                                if (!ParentPath.Equals(NodePath) || node.NodeType.Equals("app:filelink") || node.NodeType.Equals("app:folderlink"))
                                {
                                    node.IsShortCut = true;
                                }
                            }
                            node.ItemPath = sourceConnection.SiteUrl.TrimEnd('/') + node.Path?.Name + "/" + node.Name;
                            // Descendants are marked false so they can be told apart from the
                            // roots the user picked.
                            node.IsSelectedResource = false;
                            if (node.NodeType.Equals("cm:folder") || node.ContentInfo is null)
                            {
                                node.ItemsCount = await GetFolderItems(sourceConnection, node, nodes);
                            }
                        }
                    }
                }
                return count;
            }
            catch (Exception ex)
            {
                // Only the message is logged here; the exception goes up through every recursion
                // level to the caller's handler, which logs it in full.
                OMigrationConfigPackage.Logger.LogError($"GetFolderItems : Error occured due to {ex.Message}.");
                throw;
            }
        }

        /// <summary>
        /// Looks up each id's metadata against alfrescoConnection.SiteUrl, with no recursion, and
        /// sets ListItemPath from the given site values, e.g. "site", "list" and "5" give
        /// "site/list/5".
        /// </summary>
        private async Task<List<Node>> StartAlfrescoListItemInventory(List<string> selectedItemIds, AlfrescoConnection alfrescoConnection, string srcSiteUrl, string srcSiteName)
        {
            List<Node> nodes = new List<Node>();
           
            try
            {
                // Cancellation is checked only once, before any service call; a cancel is logged
                // and rethrown.
                OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();

                using (IAlfrescoService alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>())
                using (ISCContentMigrator scContentMigrator = MigrationBaseFactory.GetInstance<ISCContentMigrator>())
                {
                    alfrescoService.Token = await alfrescoService.InitializeAccessToken(OMigrationConfigPackage.AlfrescoConnection);

                    foreach (string itemId in selectedItemIds)
                    {
                        NodeEntry nodeEntry = await alfrescoService.GetListItemMetaData(alfrescoConnection.SiteUrl, itemId);
                        nodes.Add(nodeEntry.Node);
                        nodeEntry.Node.ListItemPath = srcSiteUrl + "/" + srcSiteName + "/" + itemId;
                        nodeEntry.Node.IsSelectedResource = true;
                    }
                }
                return nodes;
            }
            catch (OperationCanceledException)
            {
                OMigrationConfigPackage.Logger.LogError($"InventoryForContent: Operation Cancelled by User");
                throw;
            }
            catch (Exception ex)
            {
                OMigrationConfigPackage.Logger.LogException(ex, $"StartAlfrescoListItemInventory : Error Occured ");
                // A failure on any item stops the loop and is rethrown to the caller.
                throw;
            }
        }

    }
}
