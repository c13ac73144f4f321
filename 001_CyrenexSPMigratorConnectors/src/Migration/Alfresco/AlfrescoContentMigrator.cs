/*
 * Turns a selection of Alfresco nodes into flat lists of folders and files, or into a table of
 * list-item metadata, and hands them to the generic SharePoint content migrator.
 * StartAlfrescoContentMigration resolves the destination library and loads Alfresco users into the
 * shared config package. It then converts each selected node into an SCFolder or SCFile with a
 * source-relative URL from PrepareSourceNodeUrl. GetFolderItems walks folder contents depth-first
 * and appends to the same tuple. When the template allows shortcuts, a node reached through a
 * location other than its own path, or a link node with a destination, is marked as a shortcut and
 * carries its resolved original URL.
 */
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts.Alfresco;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Connectors.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SKMigrationConstant = Cyrenex.SPMigrator.SKModels.SharePoint.SKMigrationConstant;

namespace Cyrenex.SPMigrator.Connectors.Migration.Alfresco
{
    public class AlfrescoContentMigrator : SCContentMigrator, IAlfrescoContentMigrator
    {
        #region Constructors
        /// <summary>
        /// All helpers and services used below come from MigrationBaseFactory, which is handed to
        /// the base here.
        /// </summary>
        public AlfrescoContentMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {

        }
        #endregion Constructors

        #region Migration Helper Methods

        /// <summary>
        /// Starts the alfresco content migration.
        /// </summary>
        /// <param name="selectedNodes">The selected alfresco nodes to migrate.</param>
        /// <param name="alfrescoConnection">The source alfresco connection.</param>
        /// <param name="sourceFolderUrl">Folder URL in source.</param>
        /// <param name="CMTemplateMessage">The content migration template.</param>
        /// <param name="destList">The destination library.</param>
        /// <param name="destFolderUrl">The destination folder URL.</param>
        /// <param name="importCopyOptionsMessage">The import copy options message.</param>
        /// <param name="srcSiteUrl">The source site URL.</param>
        /// <param name="srcSiteName">Name of the source site.</param>
        /// <param name="srcFields">The source fields.</param>
        /// <returns></returns>
        public async Task StartAlfrescoContentMigration(List<Node> selectedNodes, AlfrescoConnection alfrescoConnection, string sourceFolderUrl, ContentMigrationTemplateMessage CMTemplateMessage, Resource destList, string destFolderUrl, ImportCopyOptionsMessage importCopyOptionsMessage, string srcSiteUrl, string srcSiteName, List<SKField> srcFields)
        {
            this.OMigrationConfigPackage.NotifyProgress("Fetching the pre-requisites started");

            SKListOrLibrary destSPList;

            using (ISKListHelper skListHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
            {
                // destList.ID must parse as a GUID; new Guid throws FormatException otherwise,
                // before any Alfresco call is made.
                destSPList = await skListHelper.GetListById(new Guid(destList.ID), this.OMigrationConfigPackage.DestinationConnection,destList.SiteUrl);

                #region Fetch AlfrescoUsers and Groups.
                // Note: when we do any operation on the Alfresco Cloud, we have to create new token as token expires every 1 hour. 
                using (IAlfrescoService alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>())
                {
                    // The token is built from the config package's AlfrescoConnection, not the
                    // alfrescoConnection argument; the argument is only passed on to
                    // GetFolderItems, which never reads it.
                    alfrescoService.Token = await alfrescoService.InitializeAccessToken(this.OMigrationConfigPackage.AlfrescoConnection, 1);
                    // Only users are fetched, and they replace whatever list the shared config
                    // package held, so later steps reading AlfrescoUsers see this result.
                    OMigrationConfigPackage.AlfrescoUsers = await alfrescoService.GetUsers();
                }
                #endregion Fetch AlfrescoUsers and Groups.
            }

            this.OMigrationConfigPackage.NotifyProgress("Fetching the files and folder items to migrate");

            // Item1 collects folders and Item2 files. GetFolderItems appends into this same tuple,
            // so each folder is followed by its whole subtree before the next selected node.
            Tuple<List<SCFolder>, List<SCFile>> itemsToMigrate = new Tuple<List<SCFolder>, List<SCFile>>(new List<SCFolder>(), new List<SCFile>());

            #region Get Folders and Files Items to Migrate

            foreach (var node in selectedNodes)
            {
                string originalUrl = string.Empty;
                // The node's own repository path, made relative by PrepareSourceNodeUrl.
                string nodeUrl = await this.PrepareSourceNodeUrl(sourceFolderUrl, node);

                //Migrating shortcut if selected and updating the shortcut source to actual source url
                //logic should be handled for files and folders 
                if (CMTemplateMessage != null && CMTemplateMessage.CanMigrateShortcuts)
                {
                    // folderPath rebuilds the path from the parent node plus this node's name. For
                    // example, parent 'hr/docs' and name 'a.docx' give 'hr/docs/a.docx'; if the
                    // node's own path is 'finance/a.docx', the two differ and the node is treated
                    // as a shortcut. With no parent, folderPath is just the name, so any node
                    // whose own path has more than one segment is marked.
                    string folderPath = (node.Parent != null ? await this.PrepareSourceNodeUrl(sourceFolderUrl, node.Parent) + "/" + node.Name : node.Name);
                    if (!folderPath.TrimStart('/').Equals(nodeUrl))
                    {
                        node.IsShortCut = true;
                        // The node's real location becomes OriginalSourceUrl, while the item is
                        // placed at the parent-based path.
                        originalUrl = nodeUrl;
                        nodeUrl = folderPath;
                    }
                    else if (node.NodeType == "app:filelink" || node.NodeType == "app:folderlink")
                    {
                        // Link node types carry their target in cm:destination.
                        // GetOriginalShortcutUrl resolves it and also sets IsShortCut, while
                        // nodeUrl keeps the link's own path.
                        if (node.Properties.ContainsKey("cm:destination"))
                        {
                            originalUrl = await this.GetOriginalShortcutUrl(sourceFolderUrl, node);
                        }
                    }
                }

                // A node counts as a folder if its type is cm:folder, IsFolder is set, or it is a
                // cm:appfolderlink without content; any other node becomes an SCFile.
                if (node.NodeType.Equals("cm:folder") || node.IsFolder || (node.ContentInfo == null && node.NodeType.Equals("cm:appfolderlink")))
                {
                    // Editor falls back to the creator's display name when the modifier has none.
                    SCFolder folder = new SCFolder()
                    {
                        Url = nodeUrl,
                        Id = node.Id,
                        Name = node.Name,
                        Description = node.Description,
                        Title = node.Title,
                        IsFolder = true,
                        Author = node.CreatedByUser.DisplayName,
                        Editor = (node.ModifiedByUser.DisplayName == null ? node.CreatedByUser.DisplayName : node.ModifiedByUser.DisplayName),
                        Created = node.CreatedAt, 
                        Modified = node.ModifiedAt,
                        IsShortcut = node.IsShortCut,
                        OriginalSourceUrl = originalUrl
                    };
                    itemsToMigrate.Item1.Add(folder);
                    // Recursion is skipped for cm:appfolderlink and shortcut nodes, so their
                    // children are not collected here and such a folder is passed on without
                    // contents.
                    if (!node.NodeType.Equals("cm:appfolderlink") && !node.IsShortCut)
                    {
                        await this.GetFolderItems(alfrescoConnection, node, itemsToMigrate, sourceFolderUrl, CMTemplateMessage);
                    }
                }
                else
                {
                    // Without ContentInfo the size is 0 and MimeType is null.
                    SCFile file = new SCFile()
                    {
                        Id = node.Id,
                        Url = nodeUrl,
                        Name = node.Name,
                        FileSizeInBytes = node.ContentInfo?.SizeInBytes ?? 0,
                        MimeType = node.ContentInfo?.MimeType,
                        Author = node.CreatedByUser.DisplayName,
                        Editor = (node.ModifiedByUser.DisplayName == null ? node.CreatedByUser.DisplayName : node.ModifiedByUser.DisplayName),
                        Created = node.CreatedAt,
                        Modified = node.ModifiedAt,
                        IsShortcut = node.IsShortCut,
                        OriginalSourceUrl = originalUrl
                    };
                    itemsToMigrate.Item2.Add(file);
                }
            }
            #endregion

            this.OMigrationConfigPackage.NotifyProgress("Migration started");

            // ColumnMappings is copied onto the same template object the caller holds, so
            // FileSystemColumnMappings stays changed after this method returns.
            CMTemplateMessage.FileSystemColumnMappings = CMTemplateMessage.ColumnMappings;

            //Migrate Content
            using (ISCContentMigrator scContentMigration = MigrationBaseFactory.GetInstance<ISCContentMigrator>())
            {
                // A separate ISCContentMigrator from the factory does the migration, not this
                // instance; it receives the collected tuple, the resolved list and the source site
                // details.
                await scContentMigration.StartContentMigration(itemsToMigrate, destSPList, destFolderUrl, CMTemplateMessage, importCopyOptionsMessage, srcSiteUrl, srcSiteName, srcFields);
            }
        }

        /// <summary>
        /// Preparing the source node path from cloud node details.
        /// </summary>
        /// <param name="sourceFolderUrl">Folder URL in source.</param>
        /// <param name="node">Alfresco cloud node.</param>
        /// <returns>Source path from cloud node.</returns>
        private async Task<string> PrepareSourceNodeUrl(string sourceFolderUrl, Node node)
        {
            // Path.Name joined with the node name forms the node's full repository path, which the
            // steps below shorten.
            string nodeUrl = $"{node.Path.Name}/{node.Name}";
            // Site and user-home paths have repository segments stripped. For example, Path.Name
            // '/Company Home/Sites/hr/documentLibrary', name 'a.docx' and no source folder give
            // '/Company Home/Sites/hr/documentLibrary/a.docx'. That becomes
            // '//Sites/hr/documentLibrary/a.docx', is trimmed to
            // 'Sites/hr/documentLibrary/a.docx', then becomes 'Sites/hr//a.docx' and
            // '/hr//a.docx', and is finally collapsed and trimmed to 'hr/a.docx'.
            if ((node.Path.Name.Contains("Sites") || node.Path.Name.Contains("User Homes")))
            {
                nodeUrl = nodeUrl.Replace("Company Home", "");
                if (!string.IsNullOrEmpty(sourceFolderUrl))
                {
                    // A sourceFolderUrl of '/' is ignored; otherwise every occurrence of it is
                    // removed, which makes the path relative to the selected source folder.
                    nodeUrl = (sourceFolderUrl != null && sourceFolderUrl != "/") ? nodeUrl.Replace(sourceFolderUrl, "").Trim('/') : nodeUrl;
                }
                nodeUrl = nodeUrl.Trim('/');
                // string.Replace is ordinal and matches anywhere in the string, including inside
                // folder and file names, not only whole segments.
                nodeUrl = nodeUrl.Replace("documentLibrary", "");
                nodeUrl = nodeUrl.Replace("Sites", "");
                // Removing segments leaves runs of slashes, which the regex collapses to one
                // before the ends are trimmed.
                nodeUrl = System.Text.RegularExpressions.Regex.Replace(nodeUrl, @"\/{2,}", @"/").Trim('/');
            }
            else
            {
                // Other paths keep their segments; only the source folder and then 'Company Home'
                // are removed. For example, '/Company Home/Shared/x' with source folder '/Company
                // Home/Shared' gives 'x'.
                nodeUrl = (sourceFolderUrl != null && sourceFolderUrl != "/") ? nodeUrl.Replace(sourceFolderUrl, "").Trim('/') : nodeUrl;
                nodeUrl = nodeUrl.Replace("Company Home", "");
                nodeUrl = System.Text.RegularExpressions.Regex.Replace(nodeUrl, @"\/{2,}", @"/").Trim('/');
            }

            return nodeUrl;
        }

        /// <summary>
        /// Get the original shortcut url.
        /// </summary>
        /// <param name="sourceFolderUrl">Folder URL in source.</param>
        /// <param name="node">Alfresco cloud node.</param>
        /// <returns>Original shortcut url</returns>
        private async Task<string> GetOriginalShortcutUrl(string sourceFolderUrl, Node node)
        {
            string sourceShortcutPath = string.Empty;
            // Setting the flag here makes the caller's SCFolder or SCFile carry IsShortcut, since
            // the caller does not set it for link nodes itself.
            node.IsShortCut = true;
            // cm:destination identifies the target node. It is resolved against the config
            // package's site URL, and the returned node is made relative by the same rules as any
            // other node.
            string actualPath = node.Properties["cm:destination"]?.ToString();
            using (IAlfrescoService alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>())
            {
                Node shortcutActualPath = await alfrescoService.GetShortCutActualPath(this.OMigrationConfigPackage.AlfrescoConnection.SiteUrl, actualPath);
                sourceShortcutPath = await this.PrepareSourceNodeUrl(sourceFolderUrl, shortcutActualPath);
            }
            return sourceShortcutPath;
        }

        /// <summary>
        /// Starts the alfresco list items migration.
        /// </summary>
        /// <param name="selectedItemIds">The selected item ids.</param>
        /// <param name="alfrescoConnection">The alfresco connection.</param>
        /// <param name="CMTemplateMessage">The CM template message.</param>
        /// <param name="destList">The destination list.</param>
        /// <param name="destFolderUrl">The destination folder URL.</param>
        /// <param name="srcSiteUrl">The source site URL.</param>
        /// <param name="srcSiteName">Name of the source site.</param>
        /// <param name="srcFields">The source fields.</param>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns></returns>
        public async Task StartAlfrescoListItemsMigration(List<string> selectedItemIds, AlfrescoConnection alfrescoConnection,  ContentMigrationTemplateMessage CMTemplateMessage, Resource destList, string destFolderUrl, string srcSiteUrl, string srcSiteName, List<SKField> srcFields, string nodeType)
        {
            this.OMigrationConfigPackage.NotifyProgress("Preparing the list items data to migrate");

            //read the data from the alfresco nodes
            DataTable listItemsToMigrate = new DataTable();

            using (IAlfrescoService alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>())
            {
                alfrescoService.Token = await alfrescoService.InitializeAccessToken(this.OMigrationConfigPackage.AlfrescoConnection, 1);

                foreach (string itemId in selectedItemIds)
                {
                    DataRow dataRow = listItemsToMigrate.NewRow();
                    string tagNames = string.Empty;
                    // Each metadata key becomes a column of the same name.
                    Dictionary<string, string> itemMetaData = await alfrescoService.GetNodeMetadata(alfrescoConnection.SiteUrl, itemId);
                    if (itemMetaData.ContainsKey("cm:taggable"))
                    {
                        // A non-null cm:taggable value is used as it is; only a null value
                        // triggers a separate GetTagNames lookup.
                        tagNames = itemMetaData["cm:taggable"] ?? await alfrescoService.GetTagNames(alfrescoConnection.SiteUrl, itemId);
                    }
                    foreach (var metaData in itemMetaData)
                    {
                        if (!listItemsToMigrate.Columns.Contains(metaData.Key))
                        {
                            listItemsToMigrate.Columns.Add(new DataColumn(metaData.Key));
                        }
                        // The cm:taggable cell gets the resolved tag names; every other cell gets
                        // the raw metadata value.
                        dataRow[metaData.Key] = metaData.Key == "cm:taggable" ? tagNames : metaData.Value;
                    }
                    // Duplicate IDs in selectedItemIds give duplicate rows.
                    listItemsToMigrate.Rows.Add(dataRow);
                }
            }

            SKListOrLibrary destSPList = null;
            using (ISKListHelper skListHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
            {
                // destList.ID must parse as a GUID, as in StartAlfrescoContentMigration.
                destSPList = await skListHelper.GetListById(new Guid(destList.ID), this.OMigrationConfigPackage.DestinationConnection, destList.SiteUrl);
            }

            CMTemplateMessage.FileSystemColumnMappings = CMTemplateMessage.ColumnMappings;

            this.OMigrationConfigPackage.NotifyProgress("List items migration started");

            using (ISCContentMigrator scContentMigration = MigrationBaseFactory.GetInstance<ISCContentMigrator>())
            {
                // nodeType is forwarded unchanged with the table, the resolved list and the
                // template.
                await scContentMigration.MigreateListItems(listItemsToMigrate, destSPList, CMTemplateMessage, destFolderUrl, srcSiteUrl, srcSiteName, srcFields, nodeType);
            }
        }


        /// <summary>
        /// Gets the folder items.
        /// </summary>
        /// <param name="sourceConnection">The source connection.</param>
        /// <param name="folderNode">The folder node.</param>
        /// <param name="itemsToMigrate">The items to migrate.</param>
        /// <param name="sourceFolderUrl">Folder URL in source.</param>
        /// <param name="CMTemplateMessage">The content migration template message.</param>
        /// <returns></returns>
        private async Task<Tuple<List<SCFolder>, List<SCFile>>> GetFolderItems(AlfrescoConnection sourceConnection, Node folderNode, Tuple<List<SCFolder>, List<SCFile>> itemsToMigrate, string sourceFolderUrl, ContentMigrationTemplateMessage CMTemplateMessage)
        {
            // Any exception in this folder, including one from fetching its children, is logged
            // and swallowed. Items already appended stay in the tuple, and because each recursive
            // call has its own catch, a failure in one subfolder does not stop its siblings.
            try
            {
                using (IAlfrescoService alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>())
                {
                    // Each recursion level takes its own service instance and a fresh token, in
                    // line with the hourly token expiry noted above.
                    alfrescoService.Token = await alfrescoService.InitializeAccessToken(this.OMigrationConfigPackage.AlfrescoConnection, 1);
                    this.OMigrationConfigPackage.Logger.LogInfoMessage($"GetFolderItems : Fetching nodes started for {folderNode.Name}");
                    // A null result is treated as a folder with no children.
                    IEnumerable<Node> nodes = await alfrescoService.GetNodeChildrens(folderNode); 
                    if (nodes != null)
                    {
                        this.OMigrationConfigPackage.Logger.LogInfoMessage($"GetFolderItems : Fetching {nodes.Count()} nodes Completed for {folderNode.Name}");
                        // nodes.Count() above already enumerated the sequence once for the log
                        // line; copying it fixes the items before the loop.
                        List<Node> nodesList = new List<Node>(nodes);
                        foreach (Node node in nodesList)
                        {
                            string orignalUrl = "";
                            string nodeUrl = await this.PrepareSourceNodeUrl(sourceFolderUrl, node);

                            //Migrating shortcut if selected and updating the shortcut source to actual source url
                            //logic should be handled for files and folders 
                            if (CMTemplateMessage != null && CMTemplateMessage.CanMigrateShortcuts)
                            {
                                // The same shortcut rules as in StartAlfrescoContentMigration
                                // apply to each child.
                                string folderPath = (node.Parent != null ? await this.PrepareSourceNodeUrl(sourceFolderUrl, node.Parent) + "/" + node.Name : node.Name);
                                if (!folderPath.TrimStart('/').Equals(nodeUrl))
                                {
                                    node.IsShortCut = true;
                                    orignalUrl = nodeUrl;
                                    nodeUrl = folderPath;
                                }
                                else if (node.NodeType == "app:filelink" || node.NodeType == "app:folderlink")
                                {
                                    if (node.Properties.ContainsKey("cm:destination"))
                                    {
                                        orignalUrl = await this.GetOriginalShortcutUrl(sourceFolderUrl, node);
                                    }
                                }
                            }

                            if (node.NodeType.Equals("cm:folder") || node.IsFolder || (node.ContentInfo == null && node.NodeType.Equals("cm:appfolderlink")))
                            {
                                SCFolder folder = new SCFolder()
                                {
                                    Url = nodeUrl,
                                    Id = node.Id,
                                    Name = node.Name,
                                    Description = node.Description,
                                    Title = node.Title,
                                    IsFolder = true,
                                    Author = node.CreatedByUser.DisplayName,
                                    Editor = (node.ModifiedByUser.DisplayName == null ? node.CreatedByUser.DisplayName : node.ModifiedByUser.DisplayName),
                                    Created = node.CreatedAt,
                                    Modified = node.ModifiedAt,
                                    IsShortcut = node.IsShortCut,
                                    OriginalSourceUrl = orignalUrl
                                };
                                itemsToMigrate.Item1.Add(folder);
                                // Here recursion stops at app:folderlink and shortcut nodes, while
                                // the top-level check tests cm:appfolderlink. All other folders
                                // are walked depth-first into the same tuple.
                                if (!node.NodeType.Equals("app:folderlink") && !node.IsShortCut)
                                {
                                    await this.GetFolderItems(sourceConnection, node, itemsToMigrate, sourceFolderUrl, CMTemplateMessage);
                                }
                            }
                            else
                            {
                                SCFile file = new SCFile()
                                {
                                    Id = node.Id,
                                    Url = nodeUrl,
                                    Name = node.Name,
                                    FileSizeInBytes = node.ContentInfo?.SizeInBytes ?? 0,
                                    MimeType = node.ContentInfo?.MimeType,
                                    Author = node.CreatedByUser.DisplayName,
                                    Editor = (node.ModifiedByUser.DisplayName == null ? node.CreatedByUser.DisplayName : node.ModifiedByUser.DisplayName),
                                    Created = node.CreatedAt,
                                    Modified = node.ModifiedAt,
                                    IsShortcut = node.IsShortCut,
                                    OriginalSourceUrl = orignalUrl
                                };
                                itemsToMigrate.Item2.Add(file);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                this.OMigrationConfigPackage.Logger.LogException(Ex, "GetFolderItems failed due to error occured");
            }
            // The tuple returned is the one passed in; callers use the appended contents, not the
            // return value.
            return itemsToMigrate;
        }
        #endregion Migration Helper Methods
    }
}
