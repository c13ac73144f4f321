/*
 * Browses an Alfresco repository through IAlfrescoService as the source side of a migration
 * explorer and exposes folder levels and data-list items to a WPF view for selection. The
 * constructor starts Initialize, which fetches an access token and loads the root children.
 * OnItemDoubleClicked then drills into folders, RollUp climbs back through CurrentItem.Parent, and
 * RefreshCollection reloads the current level. Ordinary levels go through LoadResources into Nodes
 * and a grouped Resources view, while data lists, links and calendar go through LoadDataListItems
 * into the BindedItems table, and both loaders refresh AspectNames and AspectProperties.
 * ActiveParent, DrillDownCount and the drill-down flags form a path state that double-click and
 * roll-up update in step, and search filters the unfiltered copies kept in rawNodes and
 * TempararyBindedItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Alfresco;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Alfresco.Services.Http;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.Cloud;


namespace Cyrenex.SPMigrator.WPF.App.Controls.AlfrescoExplorer
{

    public class AlfrescoExplorerViewModel : ExplorerViewBase

    {

        /// <summary>
        /// Bound node list for a folder level; LoadResources and SearchData replace it as a whole
        /// rather than editing it, so the setter's change notification is what refreshes the view.
        /// </summary>
        public Caliburn.Micro.BindableCollection<ResourceNode<Cyrenex.SPMigrator.Alfresco.Models.Node>> Nodes
        {
            get
            {
                return nodes;
            }
            set
            {
                nodes = value;
                NotifyOfPropertyChange(() => Nodes);
            }
        }

        /// <summary>
        /// Unfiltered nodes of the current folder level; SearchData filters from this list and
        /// CloseSearch rebuilds Resources from it, so it is replaced on every LoadResources call.
        /// </summary>
        private List<ResourceNode<Cyrenex.SPMigrator.Alfresco.Models.Node>> rawNodes;
        private Caliburn.Micro.BindableCollection<ResourceNode<Cyrenex.SPMigrator.Alfresco.Models.Node>> nodes;

        /// <summary>
        /// Created empty in the constructor and then cleared and refilled in place by
        /// OnItemSelected, so the dependent notifications come from the SelectedNode and
        /// SelectedNodesCount setters, not from this property's setter.
        /// </summary>
        private List<ResourceNode<Cyrenex.SPMigrator.Alfresco.Models.Node>> _selectedNodes;

        public List<ResourceNode<Cyrenex.SPMigrator.Alfresco.Models.Node>> SelectedNodes
        {
            get
            {
                return _selectedNodes;
            }
            // Raises change for every property derived from the selection, so the view re-reads
            // count and both visibilities together whenever the list is replaced.
            set
            {
                _selectedNodes = value;
                NotifyOfPropertyChange(() => SelectedNodes);
                NotifyOfPropertyChange(() => SelectedNode);
                NotifyOfPropertyChange(() => DetailsVisibility);
                NotifyOfPropertyChange(() => SelectedNodesCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        private ResourceNode<Cyrenex.SPMigrator.Alfresco.Models.Node> _selectedNode;
        public ResourceNode<Cyrenex.SPMigrator.Alfresco.Models.Node> SelectedNode
        {
            get
            {
                return _selectedNode;
            }
            set
            {
                _selectedNode = value;
                NotifyOfPropertyChange(() => SelectedNode);
                NotifyOfPropertyChange(() => DetailsVisibility);
            }
        }

        private int _selectedNodeCount;
        public int SelectedNodesCount
        {
            get
            {
                return _selectedNodeCount;
            }
            set
            {
                _selectedNodeCount = value;
                NotifyOfPropertyChange(() => SelectedNodesCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        private System.Windows.Visibility _selectedItemsVisibility;
        public System.Windows.Visibility SelectedItemsVisibility
        {
            get
            {
                // Recomputed from SelectedNodes on every read and written back to the field, so a
                // value given through the setter only lasts until the next read; 3 selected nodes
                // give Visible, 1 or 0 give Hidden.
                return _selectedItemsVisibility = SelectedNodes.Count > 1 ? Visibility.Visible : Visibility.Hidden;
            }
            set
            {
                _selectedItemsVisibility = value;
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        private System.Windows.Visibility _detailsVisibility;
        public System.Windows.Visibility DetailsVisibility
        {
            get
            {
                // Visible only for exactly one selected node; 0 or 2 and more give Hidden, so with
                // nothing selected both this and SelectedItemsVisibility are Hidden.
                return _detailsVisibility = SelectedNodes.Count == 1 ? Visibility.Visible : Visibility.Hidden;
            }
            set
            {
                _detailsVisibility = value;
                NotifyOfPropertyChange(() => DetailsVisibility);
            }
        }

        private bool canShowsSelectedUser;
        private Cyrenex.SPMigrator.Alfresco.Services.Http.IHttpService _httpService;

        /// <summary>
        /// Node whose children are on screen, null at the root; set by OnItemDoubleClicked, moved
        /// to its Parent by RollUp and handed back to the loaders by RefreshCollection.
        /// </summary>
        public Cyrenex.SPMigrator.Alfresco.Models.Node CurrentItem { get; set; }
        public string LoginUserName { get; private set; }
        public Cyrenex.SPMigrator.Alfresco.Services.Contracts.IAlfrescoService AlfrescoService { get; set; }
        public Cyrenex.SPMigrator.SKModels.Alfresco.AlfrescoConnection Connection { get; set; }
        public Cyrenex.SPMigrator.Alfresco.Models.AlfrescoToken Token { get; set; }
        /// <summary>
        /// Raised by one on each folder double-click and lowered by one on each roll-up below the
        /// root; while IsDrillDownIntoSites is set, the value 3 marks the level whose opened node
        /// becomes SelectedListNode.
        /// </summary>
        public int DrillDownCount { get; set; }
        /// <summary>
        /// Turned on when a node named "sites" is opened and turned off by LoadResources(null) or
        /// by rolling up to a root, sites or user homes path.
        /// </summary>
        public bool IsDrillDownIntoSites { get; set; }
        /// <summary>
        /// Replaced by each load that returns children, so it always describes the level last
        /// loaded.
        /// </summary>
        public List<string> AspectNames { get; set; }
        public List<Cyrenex.SPMigrator.Alfresco.Models.Property> AspectProperties { get; set; }

        private Cyrenex.SPMigrator.Alfresco.Models.Node selectedListNode;
        public Cyrenex.SPMigrator.Alfresco.Models.Node SelectedListNode
        {
            get
            {
                return selectedListNode;
            }
            set
            {
                selectedListNode = value;
                // Only a node that carries properties is checked; for one without properties
                // IsDocumentLibrary keeps its previous value.
                if (value != null && value.Properties?.Count > 0)
                {
                    IsDocumentLibrary = value.GetFieldValue("componentId", string.Empty).EqualInvariant("documentLibrary");
                }
            }
        }
        private bool isDocumentLibrary;

        public bool IsDocumentLibrary
        {
            get
            {
                return isDocumentLibrary;
            }
            set
            {
                isDocumentLibrary = value;
                NotifyOfPropertyChange(() => IsDocumentLibrary);

            }
        }
        /// <summary>
        /// Turned on by opening a node titled "User Homes" and off by opening one titled "sites";
        /// RollUp leaves it unchanged.
        /// </summary>
        public bool IsDrillDownIntoUsers { get; set; }

        /// <summary>
        /// Item table for a data-list level, built by GetNodesAsDataTable; SearchData swaps in
        /// filtered copies and CloseSearch restores TempararyBindedItems.
        /// </summary>
        private DataTable bindedItems;

        public DataTable BindedItems
        {
            get
            {
                return bindedItems;
            }
            set
            {
                bindedItems = value;
                NotifyOfPropertyChange(() => BindedItems);
            }
        }

        /// <summary>
        /// Created in Initialize; OnDataItemSelected clears and refills this same list, so this
        /// setter only notifies when the list itself is replaced.
        /// </summary>
        private List<DataRow> selectedResources;

        /// <summary>
        /// List of selected rows in all rows
        /// </summary>
        public List<DataRow> SelectedResources
        {
            get
            {
                return selectedResources;
            }
            set
            {
                selectedResources = value;
                NotifyOfPropertyChange(() => SelectedResources);
            }
        }

        /// <summary>
        /// View over a copy of the folder-level nodes; LoadResources and SearchData replace it and
        /// add grouping on GroupByAttribute where a level is grouped.
        /// </summary>
        private ListCollectionView resources;

        /// <summary>
        /// List of rows in list view
        /// </summary>
        public ListCollectionView Resources
        {
            get
            {
                return resources;
            }
            set
            {
                resources = value;
                NotifyOfPropertyChange(() => Resources);
            }
        }

        private DataRow selectedResource;

        /// <summary>
        /// Selected rows from list view
        /// </summary>
        public DataRow SelectedResource
        {
            get
            {
                return selectedResource;
            }
            set
            {
                selectedResource = value;
                NotifyOfPropertyChange(() => SelectedResource);
            }
        }

        /// <summary>
        /// Starts collapsed; LoadDataListItems shows it and LoadResources collapses it, which
        /// switches the view between the item table and the node list.
        /// </summary>
        private System.Windows.Visibility itemExplorerVisibility = System.Windows.Visibility.Collapsed;

        /// <summary>
        /// SetterToShowOrHideItemExplorer
        /// </summary>
        public System.Windows.Visibility ItemExplorerVisibility
        {
            get
            {
                return itemExplorerVisibility;
            }
            set
            {
                itemExplorerVisibility = value;
                this.NotifyOfPropertyChange(() => ItemExplorerVisibility);
            }
        }
        private int selectedItemsCount;

        /// <summary>
        /// Gets or sets the count of selected rows.
        /// </summary>
        public int SelectedItemsCount
        {
            get
            {
                return selectedItemsCount;
            }
            set
            {
                selectedItemsCount = value;
                NotifyOfPropertyChange(() => SelectedItemsCount);
            }
        }

        /// <summary>
        /// Unfiltered table from the last data-list load, kept so repeated searches always filter
        /// the full set and CloseSearch can put it back.
        /// </summary>
        private DataTable TempararyBindedItems { get; set; }
        public bool IsDataListLevel { get; set; }
        /// <summary>
        /// Starts true; LoadResources sets it from the number of non-data-list nodes at the loaded
        /// level.
        /// </summary>
        private bool allowMultiResourceSelection = true;

        public bool AllowMultiResourceSelection
        {
            get
            {
                return allowMultiResourceSelection;
            }
            set
            {
                allowMultiResourceSelection = value;
                NotifyOfPropertyChange(() => AllowMultiResourceSelection);
            }
        }
        /// <summary>
        /// Name of the folder last opened by double-click; RollUp does not reset it.
        /// </summary>
        private string siteName;

        public string SiteName
        {
            get
            {
                return siteName;
            }
            set
            {
                siteName = value;
                NotifyOfPropertyChange(() => SiteName);
            }
        }
        /// <summary>
        /// SelectedNodes is assigned first because the visibility getters read its Count, and
        /// ActiveParent "/" marks the root path. Initialize is async void, so the constructor does
        /// not wait for the token or the first load; failures there surface through HasErrors,
        /// ErrorMsg and the log rather than as exceptions to the caller.
        /// </summary>
        public AlfrescoExplorerViewModel(IEventAggregator eventAggregator,
            Cyrenex.SPMigrator.SKModels.Alfresco.AlfrescoConnection connection,
            System.Guid parentId,
        Cyrenex.SPMigrator.Helper.Migration.MigrationConfigPackage configPackage,
            Cyrenex.SPMigrator.Alfresco.Services.Http.IHttpService httpService)
             : base(eventAggregator, ExplorerPosition.Source, parentId, configPackage)
        {
            SelectedNodes = new List<ResourceNode<Cyrenex.SPMigrator.Alfresco.Models.Node>>();
            ActiveParent = "/";
            _httpService = httpService;
            Connection = connection;
            NoItemsText = "No items found";
            Initialize();
            this.HasErrors = false;
            this.HasItems = false;
        }

        /// <summary>
        /// Resolves the service from MigrationConfig, hands it the connection, obtains a token and
        /// loads the root by LoadResources(null); any exception becomes HasErrors and ErrorMsg, and
        /// IsBusy is cleared in finally on every path.
        /// </summary>
        private async void Initialize()
        {
            try
            {
                IsBusy = true;
                this.SelectedResources = new List<DataRow>();
                AlfrescoService = this.MigrationConfig.GetInstance<Cyrenex.SPMigrator.Alfresco.Services.Contracts.IAlfrescoService>();
                // Connection and Token must be set on the service before LoadResources, which
                // skips the fetch entirely when the service has no access token.
                AlfrescoService.Connection = Connection;
                Token = await AlfrescoService.InitializeAccessToken(Connection, 1);
                if (Token != null)
                {
                    AlfrescoService.Token = Token;
                    await LoadResources(null);
                }
                else
                {
                    // A null token leaves the explorer empty with an error message instead of
                    // loading anything.
                    HasErrors = true;
                    ErrorMsg = "Unable to fetch token";
                }
            }
            catch (Exception ex)
            {
                HasErrors = true;
                ErrorMsg = ex.Message;
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The grid passes its selection as DataRowView items, which are unwrapped to their
        /// DataRow; SelectedResource is set only for exactly one row, e.g. 2 selected rows give
        /// null and a count of 2.
        /// </summary>
        public void OnDataItemSelected(IList selectedItems)
        {
            SelectedResources.Clear();
            var res = selectedItems.Cast<DataRowView>();
            SelectedResources.AddRange(res.Select(r => r.Row));
            SelectedResource = SelectedResources.Count == 1 ? SelectedResources.FirstOrDefault() : null;
            SelectedItemsCount = SelectedResources.Count;
        }

        /// <summary>
        /// Loads the drill down Item data.
        /// </summary>
        /// <param name="dateListNode">The listName node.</param>
        /// <returns>Task.</returns>
        private async Task LoadDataListItems(Cyrenex.SPMigrator.Alfresco.Models.Node dateListNode)
        {
            try
            {
                // Showing the item explorer switches the view from the node list to the data-list
                // table before the fetch starts.
                ItemExplorerVisibility = System.Windows.Visibility.Visible;
                NoItemsText = "No items found";
                IsBusy = true;
                HasErrors =
                    IsSearchEnabled =
                        false;
                // Each child of the data-list node is one item and becomes one table row.
                var res = await AlfrescoService.GetNodeChildrens(dateListNode, 0);
                if (res.Count() > 0)
                {
                    // Aspect names come from the single child with the most aspect names, not a
                    // union as in LoadResources; with children holding 2 and 5 names, the 5-name
                    // list is used, and children without names sort last.
                    var node = res.OrderByDescending(n => n.AspectNames?.Count()).FirstOrDefault();
                    AspectNames = node?.AspectNames?.ToList();
                    // The property definition is read from the first child, which need not be the
                    // child chosen for aspect names above.
                    var item = res.FirstOrDefault();
                    if (item.Definition != null)
                    {
                        AspectProperties = new List<Cyrenex.SPMigrator.Alfresco.Models.Property>();
                        foreach (var prop in item.Definition.Properties)
                        {
                            prop.NodeType = item.NodeType;
                            // This branch fills a new AspectProperties list, as the branch below
                            // also replaces it.
                            AspectProperties.Add(prop);
                        }
                    }
                    else
                    {
                        // Without a definition, the columns are the union of property keys over
                        // all children and the first child carrying a key supplies its default
                        // value and node type; children {x:1,y:2} and {y:3,z:4} give x=1, y=2,
                        // z=4.
                        List<Cyrenex.SPMigrator.Alfresco.Models.Property> properties = new List<Alfresco.Models.Property>();
                        foreach (var child in res)
                        {
                            if (child.Properties == null)
                                continue;
                            foreach (var prop in child.Properties)
                            {
                                if (properties == null || !properties.Any(s => s.Id.EqualInvariant(prop.Key)))
                                {
                                    properties.Add(new Cyrenex.SPMigrator.Alfresco.Models.Property()
                                    {
                                        Id = prop.Key,
                                        Title = SKHelper.SplitColumnName(prop.Key, child.NodeType),
                                        DataType = "string",
                                        DefaultValue = prop.Value.ToString(),
                                        NodeType = child.NodeType
                                    });
                                }
                            }
                        }
                        AspectProperties = properties;
                    }
                }

                // The table is rebuilt from all children even when there are none, which yields an
                // empty table and HasItems false.
                BindedItems = new DataTable();
                BindedItems = GetNodesAsDataTable(res);
                HasItems = BindedItems.Rows?.Count > 0;
            }
            catch (Exception ex)
            {
                // Failures are shown through NoItemsText rather than HasErrors, and the previous
                // BindedItems stays in place.
                NoItemsText = ex.Message;
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // Taken in finally so the unfiltered copy matches BindedItems even after a
                // failure, keeping later searches and CloseSearch consistent with the table on
                // screen.
                TempararyBindedItems = BindedItems;
                IsBusy = false;
            }
        }
        /// <summary>
        /// Loads the children of node, or of the root when node is null, into rawNodes, Nodes and
        /// Resources, and refreshes AspectNames, AspectProperties, selection mode and HasItems;
        /// errors end up in NoItemsText and the log.
        /// </summary>
        public async Task LoadResources(Cyrenex.SPMigrator.Alfresco.Models.Node node)
        {

            try
            {
                ItemExplorerVisibility = Visibility.Collapsed;
                NoItemsText = "No items found";
                IsBusy = true;
                HasErrors =
                    IsSearchEnabled =
                    false;
                // Collections are emptied before the fetch, so the view shows an empty level while
                // busy; with no access token they stay empty and HasItems is not changed.
                Nodes = null;
                rawNodes = null;
                rawNodes = new List<ResourceNode<Cyrenex.SPMigrator.Alfresco.Models.Node>>();
                Nodes = new BindableCollection<ResourceNode<Alfresco.Models.Node>>();
                if (node == null)
                {
                    this.IsDrillDownIntoSites = false;
                }
                if (!string.IsNullOrEmpty(AlfrescoService.Token?.AccessToken))
                {
                    var coreNodes = await AlfrescoService.GetNodeChildrens(node, 0);
                    var resorceNodes = new List<Cyrenex.SPMigrator.Alfresco.Models.Node>();
                    resorceNodes = coreNodes.ToList();
                    // Children are linked to CurrentItem so RollUp can climb through Parent and so
                    // IsDataListItem and the base-path logic, which both need a Parent, work on
                    // them; at the root their Parent is left as the service returned it.
                    if (CurrentItem != null && node != null)
                    {
                        foreach (var child in resorceNodes)
                        {
                            child.Parent = CurrentItem;
                            child.ParentNodeType = CurrentItem.NodeType;
                        }
                    }
                    if (coreNodes.Count() > 0)
                    {
                        // Distinct union of aspect names over all children; [a,b] and [b,c] give
                        // [a,b,c].
                        AspectNames = coreNodes.Where(n => n.AspectNames != null).SelectMany(n => n.AspectNames).Distinct().ToList();
                        if (coreNodes.FirstOrDefault().Definition != null)
                        {
                            AspectProperties = coreNodes.FirstOrDefault().Definition.Properties.ToList();
                        }
                        else
                        {
                            // Same key-union rule as in LoadDataListItems: the first child
                            // carrying a key supplies its value and type.
                            List<Cyrenex.SPMigrator.Alfresco.Models.Property> properties = new List<Alfresco.Models.Property>();
                            foreach (var child in coreNodes)
                            {
                                if (child.Properties == null)
                                    continue;
                                foreach (var prop in child.Properties)
                                {
                                    if (properties == null || !properties.Any(s => s.Id.EqualInvariant(prop.Key)))
                                    {
                                        properties.Add(new Cyrenex.SPMigrator.Alfresco.Models.Property()
                                        {
                                            Id = prop.Key,
                                            Title = SKHelper.SplitColumnName(prop.Key, child.NodeType),
                                            DataType = "string",
                                            DefaultValue = prop.Value.ToString(),
                                            NodeType = child.NodeType
                                        });
                                    }
                                }
                            }
                            AspectProperties = properties;
                        }
                    }

                    // Each node is wrapped with its type and a group label from
                    // Constant.GetGroupByName, which the grouping below sorts into sections.
                    rawNodes = new List<ResourceNode<Alfresco.Models.Node>>(resorceNodes.Select(s => new ResourceNode<Alfresco.Models.Node>
                    { Node = s, NodeType = s.NodeType, GroupByAttribute = SPMigrator.Alfresco.Constant.GetGroupByName(s.NodeType, node == null ? s.Name : s.Name) }));
                    Nodes = new BindableCollection<ResourceNode<Alfresco.Models.Node>>(rawNodes);

                    // Resources wraps its own copy of Nodes, so it has to be rebuilt whenever
                    // Nodes is replaced.
                    Resources = new ListCollectionView(new BindableCollection<ResourceNode<Alfresco.Models.Node>>(Nodes));

                    // Grouping is used at the root, inside site and records-site nodes, and for
                    // nodes whose parent type is "User Homes"; every other level is shown flat.
                    if (node == null || node.NodeType == "st:site" || node.NodeType == "rma:rmsite" || node.ParentNodeType == "User Homes")
                    {
                        Resources?.GroupDescriptions.Add(new PropertyGroupDescription("GroupByAttribute"));
                    }
                    else
                    {
                        Resources?.GroupDescriptions.Clear();
                    }
                    // Multi-select needs more than one non-data-list node: 3 folders and 1 data
                    // list give true, 1 folder and 2 data lists give false.
                    AllowMultiResourceSelection =Nodes.Where(s => s.Node.NodeType!= "dl:dataList").Count() > 1;
                    HasItems = Nodes?.Count > 0;
                }
            }
            catch (Exception ex)
            {
                NoItemsText = ex.Message;
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Converts IEnumerable to DataTable
        /// </summary>
        /// <param name="nodeList"></param>
        /// <returns></returns>
        public DataTable GetNodesAsDataTable(IEnumerable<SPMigrator.Alfresco.Models.Node> nodeList)
        {
            try
            {
                // An empty input gives a table with no columns and no rows.
                var dt = new DataTable();
                if (nodeList.Count() == 0)
                {
                    return dt;
                }
                // Nodes without properties give no row and add no columns.
                var nodeData = nodeList.Where(s => s.Properties != null);
                var nodeKeys = nodeData.SelectMany(dict => GetColumnName(dict)).Distinct().ToList();
                // Preferred columns for the first node's type come first, in that order, if
                // present in the data; remaining keys follow in the order found, then "Item Id".
                // Preferred [Name, Title] with keys [Modified, Name] gives Name, Modified, Item
                // Id.
                var columns = SPMigrator.Alfresco.Constant.GetColumnsByNodeType(nodeList.FirstOrDefault()?.NodeType);
                var finalColumns = new List<string>();
                foreach (var column in columns)
                {
                    if (nodeKeys.Contains(column))
                    {
                        finalColumns.Add(column);
                        nodeKeys.Remove(column);
                    }
                }
                finalColumns.AddRange(nodeKeys);
                finalColumns.Add("Item Id");
                foreach (var key in finalColumns)
                {
                    dt.Columns.Add(new DataColumn(key));
                }
                foreach (var node in nodeData)
                {
                    var nodeItem = dt.NewRow();
                    // Property keys are turned into column names through SplitColumnName so each
                    // value lands in the column built from the same key.
                    var dict = node.Properties.ToDictionary(kvp => Cyrenex.SPMigrator.Helper.SKHelper.SplitColumnName(kvp.Key, nodeList.FirstOrDefault().NodeType), kvp => kvp.Value);
                    foreach (var prop in dict)
                    {
                        nodeItem[prop.Key] = prop.Value;
                    }
                    // The node id is stored in its own column so a row can be matched back to its
                    // node.
                    nodeItem["Item Id"] = node.Id;
                    dt.Rows.Add(nodeItem);
                }
                return dt;
            }
            catch (Exception ex)
            {
                // Any exception is logged and an empty table is returned, so callers always get a
                // table.
                this.MigrationConfig.Logger.LogException(ex);
                return new DataTable();
            }
        }

        private IEnumerable<string> GetColumnName(Cyrenex.SPMigrator.Alfresco.Models.Node node)
        {
            // Column names for one node's property keys, split with that node's own type; callers
            // pass only nodes whose Properties are set.
            return node.Properties?.Keys?.Select(s => SPMigrator.Helper.SKHelper.SplitColumnName(s, node.NodeType)).ToList();
        }

        /// <summary>
        /// Waits one second while busy, then restores the unfiltered node view with grouping on and
        /// the saved data-list table; only Resources, BindedItems and HasItems are restored.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            await Task.Delay(1000);
            Resources = new ListCollectionView(rawNodes);
            Resources.GroupDescriptions.Add(new PropertyGroupDescription("GroupByAttribute"));
            BindedItems = TempararyBindedItems;
            HasItems = rawNodes?.Count > 0;
            IsBusy = false;

        }

        /// <summary>
        /// Acts only on Return with non-blank SearchText, though IsBusy is set and cleared on every
        /// key. HasItems is recomputed from Nodes in finally on every call, including the data-list
        /// branch.
        /// </summary>
        public void SearchData(KeyEventArgs e)
        {
            try
            {
                IsBusy = true;
                if (e.Key == Key.Return && !string.IsNullOrWhiteSpace(SearchText))
                {
                    if (this.IsDataListItem(CurrentItem))
                    {
                        DataTable dataTable = new DataTable();

                        // Clone copies the columns only; matching rows from the unfiltered table
                        // are copied into it, so each search starts from the full item set.
                        dataTable = BindedItems.Clone();

                        // A row matches when any cell contains the search text, ignoring case;
                        // "inv" matches a cell "Invoice 7".
                        var rows = (TempararyBindedItems.Rows.Cast<DataRow>()
                                                                      .Where(r => r.ItemArray.Any(
                                                                          c => c.ToString().IndexOf(SearchText,
                                                                            StringComparison.OrdinalIgnoreCase) >= 0)))
                                                                      .ToArray();
                        foreach (var dr in rows)
                        {
                            DataRow row = dataTable.NewRow();
                            row.ItemArray = dr.ItemArray;
                            dataTable.Rows.Add(row);
                        }
                        BindedItems = dataTable;
                        dataTable = null;
                    }
                    else
                    {
                        // SearchText itself is lowered, so the box shows the lowered text; nodes
                        // match on name, modifier or creator display name by substring.
                        SearchText = SearchText.ToLower();
                        Nodes = null;
                        Nodes = new BindableCollection<ResourceNode<Alfresco.Models.Node>>(rawNodes.Where(x => x.Node.Name.ToLower().Contains(SearchText) || (x.Node.ModifiedByUser != null && x.Node.ModifiedByUser.DisplayName.ToString().ToLower().Contains(SearchText)) || (x.Node.CreatedByUser != null && x.Node.CreatedByUser.DisplayName.ToString().ToLower().Contains(SearchText))));
                        Resources = new ListCollectionView(Nodes);
                        Resources.GroupDescriptions.Add(new PropertyGroupDescription("GroupByAttribute"));
                    }
                }
            }
            catch (Exception ex)
            {
                HasItems = false;
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                HasItems = Nodes?.Count() > 0;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens a folder node: updates SiteName, CurrentItem, ActiveParent, DrillDownCount and the
        /// drill-down flags, then loads the level as a data-list table or a node list. Non-folder
        /// and null nodes are ignored, and exceptions clear IsBusy and are logged.
        /// </summary>
        public async Task OnItemDoubleClicked(ResourceNode<Cyrenex.SPMigrator.Alfresco.Models.Node> resourceNode)
        {
            try
            {
                if (resourceNode != null && resourceNode.Node.IsFolder)
                {
                    IsBusy = true;
                    SiteName = resourceNode?.Node.Name;
                    CurrentItem = resourceNode.Node;
                    // Checked before ActiveParent changes, since the new path depends on whether
                    // the old one was the root.
                    var isRootPath = IsRootPath(ActiveParent);
                    string basePath = "";
                    if (resourceNode != null)
                    {
                        if (this.IsDrillDownIntoUsers == false && resourceNode.Node.GetFieldValue("title").EqualInvariant("User Homes"))
                            this.IsDrillDownIntoUsers = true;

                        if (this.IsDrillDownIntoUsers && resourceNode.Node.GetFieldValue("title").EqualInvariant("sites"))
                            this.IsDrillDownIntoUsers = false;

                        if (resourceNode.Node.Parent != null)
                        {
                            // Sites and records sites under a node titled "sites" get the "Sites/"
                            // prefix, and folders under "User Homes" get "User Homes/"; any other
                            // node gets no prefix.
                            if (resourceNode.Node.Parent.GetFieldValue("title").EqualInvariant("sites") && (resourceNode.NodeType == "st:site"
                                                    || resourceNode.NodeType == "rma:rmsite"))
                            {
                                basePath = "Sites/";
                            }

                            if (resourceNode.Node.Parent.GetFieldValue("title").EqualInvariant("User Homes") && resourceNode.NodeType == "cm:folder")
                            {
                                basePath = "User Homes/";
                            }
                        }
                        // When IsRootPath treats the path as the root, "/" + "Sites/" + "finance"
                        // gives "/Sites/finance"; otherwise a slash and the name are appended,
                        // e.g. "/Sites/finance/documentLibrary".
                        ActiveParent = isRootPath ? ActiveParent + basePath + resourceNode.Node.Name : ActiveParent + "/" + resourceNode.Node.Name;

                        ++DrillDownCount;

                        // The opened node becomes SelectedListNode at the third level under sites,
                        // when its parent is a site or records site, or when it is a data list
                        // itself.
                        if ((this.IsDrillDownIntoSites && DrillDownCount == 3) || (resourceNode.Node.Parent != null && (resourceNode.Node.Parent.NodeType.EqualInvariant("st:site", StringComparison.OrdinalIgnoreCase) || resourceNode.Node.Parent.NodeType.EqualInvariant("rma:rmsite", StringComparison.OrdinalIgnoreCase))) || resourceNode.Node.NodeType.EqualInvariant("dl:dataList", StringComparison.OrdinalIgnoreCase))
                        {
                            this.SelectedListNode = resourceNode.Node;
                            // Falls back to an empty list when the node has no aspect names; the
                            // following load replaces AspectNames again if it returns children.
                            this.AspectNames = new List<string>(resourceNode.Node.AspectNames ?? Enumerable.Empty<string>());
                        }
                        // Once set, the flag stays on until LoadResources(null) or RollUp clears
                        // it.
                        if (this.IsDrillDownIntoSites == false)
                            this.IsDrillDownIntoSites = resourceNode.Node.Name.EqualInvariant("sites", StringComparison.OrdinalIgnoreCase);
                    }
                    // Data lists, links and calendar show their children as a table; every other
                    // folder shows a node list. The loaders clear IsBusy in their own finally
                    // blocks.
                    if (IsDataListItem(resourceNode.Node))
                    {
                        IsDataListLevel = true;
                        await LoadDataListItems(resourceNode.Node);
                    }
                    else
                    {
                        IsDataListLevel = false;
                        await LoadResources(resourceNode.Node);
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                this.MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// True only for a node with a parent that is a data list or is named links or calendar;
        /// since &amp;&amp; binds tighter than ||, a node without a parent is never a data-list
        /// item.
        /// </summary>
        private bool IsDataListItem(Cyrenex.SPMigrator.Alfresco.Models.Node item)
        {
            if (item == null)
                return false;
            return item.Parent != null && item.NodeType.EqualInvariant("dl:dataList", StringComparison.OrdinalIgnoreCase)
                            || (item.Parent != null && (item.Name.EqualInvariant("links", StringComparison.OrdinalIgnoreCase)
                            || item.Name.EqualInvariant("calendar", StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// At the root this only clears CurrentItem. Below it, it lowers DrillDownCount, moves
        /// CurrentItem to its parent, trims ActiveParent and reloads that level as a node list,
        /// even when the parent is a data list.
        /// </summary>
        public async Task RollUp()
        {
            try
            {
                if (!IsRootPath(ActiveParent))
                {
                    --DrillDownCount;
                    IsBusy = true;
                    var url = CurrentItem.Name;
                    CurrentItem = CurrentItem.Parent;
                    if (ActiveParent.EndsWith("documentLibrary"))
                    {
                        // Only the backing field is written, so no change notification is raised
                        // for IsDocumentLibrary here.
                        isDocumentLibrary = false;
                    }
                    // A null parent or Id "0" resets to "/"; otherwise the last segment is dropped
                    // when a slash lies past index 0, e.g. "/Sites/finance/documentLibrary" gives
                    // "/Sites/finance", while "/Sites" stays as it is.
                    ActiveParent = CurrentItem == null || CurrentItem.Id == "0" ? "/" : ActiveParent.LastIndexOf("/", StringComparison.Ordinal) > 0 ? ActiveParent.Substring(0, ActiveParent.LastIndexOf("/", StringComparison.Ordinal)) : ActiveParent;
                    // Rolling back to the root, sites or user homes path ends the sites
                    // drill-down, with or without the leading slash.
                    if (ActiveParent == "/Sites" || ActiveParent == "/User Homes" || ActiveParent == "Sites" || ActiveParent == "User Homes" || ActiveParent == "/")
                    {
                        this.IsDrillDownIntoSites = false;
                    }
                    if (!string.IsNullOrEmpty(ActiveParent))
                        await LoadResources(CurrentItem);
                    else
                        await LoadResources(null);
                }
                else
                {
                    CurrentItem = null;
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                this.MigrationConfig.Logger.LogException(ex);
            }

        }
        /// <summary>
        /// Same pattern as OnDataItemSelected for nodes: the list is refilled in place,
        /// SelectedNode is set only for exactly one node, and the count setter refreshes
        /// SelectedItemsVisibility.
        /// </summary>
        public void OnItemSelected(IList selectedItems)
        {
            SelectedNodes.Clear();
            SelectedNodes.AddRange(selectedItems.Cast<ResourceNode<Alfresco.Models.Node>>());
            SelectedNode = SelectedNodes.Count == 1 ? _selectedNodes.FirstOrDefault() : null;
            SelectedNodesCount = SelectedNodes.Count;
        }

        /// <summary>
        /// Reloads the current level through the same data-list or node-list choice as
        /// OnItemDoubleClicked, and loads the root when ActiveParent is empty.
        /// </summary>
        public async Task RefreshCollection()
        {
            if (!string.IsNullOrEmpty(ActiveParent))
            {
                if (IsDataListItem(CurrentItem))
                {
                    await LoadDataListItems(CurrentItem);
                }
                else
                {
                    await LoadResources(CurrentItem);
                }
            }
            else
            {
                await LoadResources(null);
            }

        }


    }
}
