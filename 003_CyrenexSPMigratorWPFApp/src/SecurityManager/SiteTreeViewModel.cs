/*
 * Drives a lazily loaded, selectable tree of sites, webs, lists and libraries for one connection.
 * Root nodes come from the site explorer once connection cookies are resolved, and each node's
 * children are fetched on its first expansion, replacing a placeholder child. Every loaded node
 * with a site url is also kept in the flat AllResources list, and its selection state is mirrored
 * there by SiteUrl or ID. Outside popup mode each selection change publishes a SiteChangedMessage
 * through the event aggregator, tagged with ViewModelId. Search input is debounced by a one-second
 * timer, and the search then hides nodes whose names and loaded descendants do not match.
 */
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Connectors;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// Runs in one of two modes fixed at construction: a main tree that auto-selects its first root
    /// and publishes changes, or a popup tree that only records choices and can cascade selection
    /// to sub-webs.
    /// </summary>
    public class SiteTreeViewModel : Screen
    {
        #region Constructor

        /// <summary>
        /// Passing false for canLoadRootResources puts the tree in popup mode and skips the initial
        /// load, so it starts with no Resources.
        /// </summary>
        public SiteTreeViewModel(IMigrationBaseFactory migrationBaseFactory,
            IEventAggregator eventAggregator,
            Connection connection,
            ISiteExplorerBase siteExplorerBase, bool canLoadRootResources = true)
        {
            HasItems = true;
            // Debounce timer for search, in milliseconds; its Elapsed handler is attached on the
            // first SearchTextChanged call.
            delayTimer = new System.Timers.Timer(1000);
            CookieHelper = new ConnectionCookieHelper(migrationBaseFactory);
            EventAggregator = eventAggregator;
            Connection = connection;
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = MigrationBaseFactory.MigrationConfig;
            this.siteExplorerBase = siteExplorerBase;
            ShowIncludeSubWebs = false;
            SelectedResourceNodes = new List<ResourceNode>(); ;
            AllResources = new List<ResourceNode>();
            canLoadRootReources = canLoadRootResources;
            // Writes the field rather than IsFromPopup, so the setter's recalculation is skipped
            // and ShowIncludeSubWebs keeps the false set above.
            isFromPopup = !canLoadRootResources;
            if (canLoadRootResources)
                LoadRootResources();
        }

        #endregion

        #region Variables

        private readonly IEventAggregator EventAggregator;

        private readonly IMigrationBaseFactory MigrationBaseFactory;

        /// <summary>
        /// Replaced by the cookie-enriched connection in LoadRootResources; every later explorer
        /// and security call uses that instance.
        /// </summary>
        private Connection Connection { get; set; }

        public ISiteExplorerBase siteExplorerBase;
        private string searchText;
        private bool isBusy;
        private BindableCollection<ResourceNode> resources;
        private List<ResourceNode> selectedResourceNodes;
        /// <summary>
        /// Copy of the top-level nodes taken after each root or list load.
        /// </summary>
        public List<ResourceNode> RawResources { get; set; }

        private MigrationConfigPackage MigrationConfig { get; set; }

        private bool isFromPopup;
        private bool hasErrors, isListLevel, showIncludeSubWebs;

        private bool canSelectSubWebs, canSelectAllList;
        private int? selectedResouresCount;
        private bool hasitems;
        /// <summary>
        /// Ensures DelayTimer_Elapsed is subscribed only once, however many times SearchTextChanged
        /// runs.
        /// </summary>
        private bool isFirstTimeSearched;
        private System.Timers.Timer delayTimer;

        #endregion

        #region Properties

        public string SearchText
        {
            get
            {
                return searchText;
            }

            set
            {
                searchText = value;
                NotifyOfPropertyChange(() => SearchText);
            }
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }

            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public BindableCollection<ResourceNode> Resources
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

        public List<ResourceNode> SelectedResourceNodes
        {
            get
            {
                return selectedResourceNodes;
            }

            set
            {
                selectedResourceNodes = value;
                NotifyOfPropertyChange(() => SelectedResourceNodes);
            }
        }

        /// <summary>
        /// Root web built from the connection, sent as the web in every SiteChangedMessage.
        /// </summary>
        public Resource CurrentWeb { get; set; }

        public Guid ViewModelId { get; set; }

        public bool IsFromPopup
        {
            get
            {
                return isFromPopup;
            }

            set
            {
                isFromPopup = value;
                // IsListLevel's setter applies the same formula, so the result does not depend on
                // which of the two is set first.
                ShowIncludeSubWebs = value && !IsListLevel;
                NotifyOfPropertyChange(() => IsFromPopup);
            }
        }

        public bool HasErrors
        {
            get
            {
                return hasErrors;
            }

            set
            {
                hasErrors = value;
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        public bool IsListLevel
        {
            get
            {
                return isListLevel;
            }

            set
            {
                isListLevel = value;
                ShowIncludeSubWebs = !value && IsFromPopup;
                NotifyOfPropertyChange(() => IsListLevel);
            }
        }

        public bool ShowIncludeSubWebs
        {
            get
            {
                return showIncludeSubWebs;
            }

            set
            {
                showIncludeSubWebs = value;
                NotifyOfPropertyChange(() => ShowIncludeSubWebs);
            }
        }

        /// <summary>
        /// Last node passed to ResourceNodeChecked, or the first AllResources entry after
        /// SelectAllLists.
        /// </summary>
        public ResourceNode CurrentResourceNode { get; set; }

        public bool CanSelectSubWebs
        {
            get
            {
                return canSelectSubWebs;
            }

            // Every assignment, even of the same value, clears the whole selection from the
            // top-level nodes down; the clearing runs in the background and can finish after the
            // change notification.
            set
            {
                canSelectSubWebs = value;
                List<ResourceNode> list = Resources?.Where(s => s.Parent == null)?.ToList();
                ClearSites(list);
                NotifyOfPropertyChange(() => CanSelectSubWebs);
            }
        }

        /// <summary>
        /// Flat list of every loaded node that has a site url, used to look up and mirror selection
        /// state by SiteUrl or ID.
        /// </summary>
        public List<ResourceNode> AllResources { get; set; }

        /// <summary>
        /// Raised while a load, clear or selection pass changes nodes, and lowered in the finally
        /// blocks.
        /// </summary>
        public bool isSelectedNodesChanged { get; set; }

        private bool canLoadRootReources { get; set; }

        /// <summary>
        /// When true, site collections, multiple webs and tabular sites are created without a
        /// placeholder child, so they cannot be expanded.
        /// </summary>
        public bool ShowOnlySiteCollections { get; set; }

        protected ConnectionCookieHelper CookieHelper { get; set; }

        public bool CanSelectAllList
        {
            get
            {
                return canSelectAllList;
            }

            set
            {
                canSelectAllList = value;
                NotifyOfPropertyChange(() => CanSelectAllList);
            }
        }

        /// <summary>
        /// True only while NodeExpanded is fetching children, so ResourceNodeChecked can tell
        /// source-driven expansions apart.
        /// </summary>
        private bool isNodeExpandedBySource { get; set; }

        public int? SelectedResouresCount
        {
            get
            {
                // Zero is reported as null so that no count is shown; for example 0 gives null, 3
                // gives 3, and null stays null.
                return selectedResouresCount != 0 ? selectedResouresCount : null;
            }

            set
            {
                selectedResouresCount = value;
                NotifyOfPropertyChange(() => SelectedResouresCount);
            }
        }

        /// <summary>
        /// Goes false when search hides every top-level node; it starts true so the empty-state
        /// view is not shown before loading.
        /// </summary>
        public bool HasItems
        {
            get
            {
                return hasitems;
            }

            set
            {
                hasitems = value;
                NotifyOfPropertyChange(() => HasItems);
            }
        }

        #endregion

        #region LoadRootResources

        /// <summary>
        /// Exceptions never leave this async void method; any failure replaces the tree with one
        /// error node, and the finally block always clears busy state and recounts.
        /// </summary>
        private async void LoadRootResources()
        {
            try
            {
                IsBusy = true;
                isSelectedNodesChanged = true;
                HasErrors = false;
                List<ResourceNode> resources = new List<ResourceNode>();
                // The rest runs once the constructor has returned, so the owner has named the tree
                // (ViewModelId) before the first selection is published with it.
                await Task.Yield();

                // Cookies must be attached before any explorer call, since the returned connection
                // is stored and reused.
                Connection = await CookieHelper.GetConnectionCookies(Connection);

                CurrentWeb = new Resource(SharePointSiteObject.Web)
                {
                    Name = Connection.SiteName,
                    SiteUrl = Connection.SiteUrl,
                    Url = Connection.SiteUrl
                };

                // A normal site connection gets one root for the current web, while a central
                // admin connection gets its loaded children, with nested children built
                // recursively.
                if (Connection.IsCentralAdmin == false)
                {
                    CurrentWeb = await siteExplorerBase.GetCurrentWebSiteUrl(CurrentWeb, Connection, Connection.SiteUrl);
                    resources.Add(new ResourceNode(CurrentWeb, null, true));
                }
                else
                {
                    List<Resource> childResources = await siteExplorerBase.LoadChildren(null, Connection, true);
                    // One returned resource of type None is the explorer's error placeholder, so
                    // it marks HasErrors.
                    if (childResources != null && childResources.Count == 1)
                        HasErrors = childResources.FirstOrDefault().NodeType == SharePointSiteObject.None;

                    resources.AddRange(BuildNodes(null, childResources));
                }

                // Nodes with a placeholder child, lists and libraries are dropped; each kept node
                // is rebuilt from its Resource alone by CreateChildNode, with no parent.
                Resources = new BindableCollection<ResourceNode>(resources.Where(s => s.HasDummyChild != true && s.Resource.NodeType != SharePointSiteObject.List &&
                                       s.Resource.NodeType != SharePointSiteObject.Library).Select(s => CreateChildNode(s.Resource)));

                if (!IsFromPopup)
                {
                    Resources.FirstOrDefault().IsSelected = true;
                }

                // Roots must be in AllResources before ResourceNodeChecked runs, because that
                // method looks the node up there by SiteUrl.
                AllResources.AddRange(Resources.Where(s => !string.IsNullOrEmpty(s.Resource.SiteUrl)));
                RawResources = new List<ResourceNode>(Resources);

                if (!IsFromPopup)
                {
                    ResourceNodeChecked(Resources.FirstOrDefault());
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                MigrationConfig.Logger.LogException(ex);
                HasErrors = true;
                SetErrorResource(ex.Message);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                HasErrors = true;
                SetErrorResource(ex.Message);
            }
            finally
            {
                HasItems = Resources.Any(s => s.CanHideNode == false);
                IsBusy = false;
                SelectedResouresCount = GetSelectedResourcesCount();
                isSelectedNodesChanged = false;
            }
        }

        private IEnumerable<ResourceNode> BuildNodes(ResourceNode root, List<Resource> resources)
        {
            // Select keeps order, so list[x] always pairs with resources[x] in the loop below.
            List<ResourceNode> list = resources.Select(r => new ResourceNode(r, root, true)).ToList();
            for (int x = 0; x < resources.Count; x++)
            {
                if (resources[x].Children.Count > 0)
                {
                    // Children that came with the resource are attached now and the node is marked
                    // as already searched.
                    list[x].SearchedForChildren = true;
                    list[x].Children.AddRange(BuildNodes(list[x], resources[x].Children));
                }
            }
            return list;
        }

        /// <summary>
        /// Fire-and-forget wrapper that keeps IsBusy and the changed flag raised until the
        /// background clear finishes, and logs any failure.
        /// </summary>
        private async void ClearSites(List<ResourceNode> resourceNodes)
        {
            try
            {
                IsBusy = true;
                isSelectedNodesChanged = true;
                await Task.Run(() => ClearSelectedSites(resourceNodes));
            }
            catch (Exception e)
            {
                MigrationConfig.Logger.LogException(e);
            }
            finally
            {
                isSelectedNodesChanged = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Unselects the given nodes and, through recursion, every loaded descendant with a site
        /// url; each call, nested ones included, also unselects all of AllResources and replaces
        /// SelectedResourceNodes with a new empty list.
        /// </summary>
        private async Task ClearSelectedSites(List<ResourceNode> resourceNodes)
        {
            await Task.Run(async () =>
            {
                foreach (ResourceNode resource in resourceNodes)
                {
                    resource.IsSelected = false;
                    // Descends only into real children: a node whose only child is the placeholder
                    // is skipped, unless it is a root.
                    if ((resourceNodes != null && resource.HasDummyChild != true) || resource.Parent == null)
                    {
                        foreach (ResourceNode childResource in resource.Children)
                        {
                            if (childResource.Resource.SiteUrl != null)
                            {
                                 await ClearSelectedSites(new List<ResourceNode> { childResource });
                            }
                        }
                    }
                }

                foreach (ResourceNode res in AllResources)
                {
                    res.IsSelected = false;
                }
                SelectedResourceNodes = new List<ResourceNode>();
            });
        }

        /// <summary>
        /// The error node has type None, so it cannot be opened and ResourceNodeChecked does not
        /// publish it.
        /// </summary>
        private void SetErrorResource(string error)
        {
            BindableCollection<ResourceNode> errors = new BindableCollection<ResourceNode>();
            errors.Add(new ResourceNode(new Resource(SharePointSiteObject.None) { Name = error }, null, false));
            Resources = errors;
        }

        #endregion

        #region ResourceNodeChecked

        /// <summary>
        /// Expects the node's IsSelected to already hold its new value. Lists and libraries are
        /// matched by ID and type, and sites by SiteUrl and type. If a node is missing from
        /// AllResources, the lookup throws, the rest is skipped and only the finally block runs.
        /// </summary>
        public async void ResourceNodeChecked(ResourceNode resourceNode)
        {
            try
            {
                InitializeCancellationToken();
                // TrimEnd removes every trailing slash, so "x//" becomes "x" and SiteUrl
                // comparisons against stored nodes match.
                if (!string.IsNullOrEmpty(resourceNode.Resource.SiteUrl) && resourceNode.Resource.SiteUrl.EndsWith("/"))
                    resourceNode.Resource.SiteUrl = resourceNode.Resource.SiteUrl.TrimEnd(new char[] { '/' });
                CurrentResourceNode = resourceNode;
                if (resourceNode.Resource.NodeType == SharePointSiteObject.List || resourceNode.Resource.NodeType == SharePointSiteObject.Library)
                {
                    if (resourceNode.IsSelected)
                    {
                        AllResources.FirstOrDefault(r => r.Resource.ID.Equals(resourceNode.Resource.ID)
                            && r.Resource.NodeType == resourceNode.Resource.NodeType).IsSelected = true;
                        // True only when every top-level node is selected; for example two of
                        // three lists selected gives false.
                        CanSelectAllList = !Resources.Any(p => !p.IsSelected);
                        SelectedResourceNodes.Add(resourceNode);
                    }
                    else
                    {
                        CanSelectAllList = false;
                        AllResources.FirstOrDefault(r => r.Resource.ID.Equals(resourceNode.Resource.ID)
                              && r.Resource.NodeType == resourceNode.Resource.NodeType).IsSelected = false;
                        SelectedResourceNodes.Remove(SelectedResourceNodes.FirstOrDefault(s => s.Resource.ID.Equals(resourceNode.Resource.ID)));
                    }
                    isSelectedNodesChanged = true;
                }
                else
                {
                    // In a popup that includes sub-webs, the new state is pushed to every loaded
                    // descendant first.
                    if (isFromPopup && CanSelectSubWebs)
                    {
                        CheckUncheckChildren(resourceNode);
                    }

                    if (!string.IsNullOrEmpty(resourceNode.Resource.SiteUrl))
                        AllResources.FirstOrDefault(s => s.Resource.SiteUrl.Equals(resourceNode.Resource.SiteUrl)
                                && s.Resource.NodeType == resourceNode.Resource.NodeType).IsSelected = resourceNode.IsSelected;
                    if (resourceNode.IsSelected)
                    {
                        // In sub-web popup mode, the changed flag is raised only if the node was
                        // already expanded or if site-collection-only mode applies outside a
                        // source expansion; the node is then expanded.
                        if (isFromPopup && CanSelectSubWebs)
                        {
                            if (resourceNode.IsNodeExpanded)
                            {
                                isSelectedNodesChanged = true;
                            }

                            resourceNode.IsNodeExpanded = true;
                            if (ShowOnlySiteCollections && !isNodeExpandedBySource)
                            {
                                isSelectedNodesChanged = true;
                            }
                        }
                        else
                            isSelectedNodesChanged = true;

                        SelectedResourceNodes.Add(resourceNode);
                    }
                    else
                    {
                        isSelectedNodesChanged = true;
                        if (!string.IsNullOrEmpty(resourceNode.Resource.SiteUrl))
                            selectedResourceNodes.Remove(SelectedResourceNodes.FirstOrDefault(s => s.Resource.SiteUrl.Equals(resourceNode.Resource.SiteUrl) && s.Resource.NodeType == resourceNode.Resource.NodeType));
                    }

                    IsBusy = true;
                    // The first selected node, not necessarily the one just toggled; after a
                    // deselection this can be another node or null.
                    Resource resource = SelectedResourceNodes?.FirstOrDefault()?.Resource;

                    if (resource?.NodeType == SharePointSiteObject.Web)
                    {
                        try
                        {
                            using (var securityMngr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                            {
                                // The role-assignment query runs on the thread pool; if it fails,
                                // it is logged and the message is still published.
                                var hasUniqueRoles = await Task.Run(() => securityMngr.WebHasUniqueRoleAssignments(Connection, resource.SiteUrl));
                                resource.HasUniquePermission = hasUniqueRoles;
                            }
                        }
                        catch (Exception e)
                        {
                            MigrationConfig.Logger.LogException(e);
                        }
                    }
                    // With nothing selected, resource is null, null differs from None, and a
                    // message with a null resource is still published; the flag passed after
                    // CurrentWeb is true only for two or more selected nodes.
                    if (!isFromPopup && resource?.NodeType != SharePointSiteObject.None)
                    {
                     SiteChangedMessage message = new SiteChangedMessage(resource, CurrentWeb,
                                SelectedResourceNodes != null && SelectedResourceNodes.Count > 1, SelectedResourceNodes, ViewModelId);
                        EventAggregator.PublishOnCurrentThread(message);
                    }
                }
                NotifyOfPropertyChange(() => SelectedResourceNodes);
            }
            catch (Exception e)
            {
                MigrationConfig.Logger.LogException(e);
            }
            finally
            {
                // The flag stays raised after a site node is selected, and is lowered after a
                // deselection or any list or library change.
                if (!resourceNode.IsSelected || resourceNode.Resource.NodeType == SharePointSiteObject.List ||
                    resourceNode.Resource.NodeType == SharePointSiteObject.Library)
                    isSelectedNodesChanged = false;

                SelectedResouresCount = GetSelectedResourcesCount();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Walks only loaded children that have a site url. Selecting adds just children that were
        /// not yet selected, deselecting removes them by SiteUrl, and each change is mirrored into
        /// AllResources when a match exists.
        /// </summary>
        private void CheckUncheckChildren(ResourceNode resourceNode)
        {
            if (resourceNode.HasDummyChild != true)
            {
                foreach (ResourceNode item in resourceNode.Children)
                {
                    if (item.Resource.SiteUrl != null)
                    {
                        if (resourceNode.IsSelected)
                        {
                            if (!item.IsSelected)
                            {
                                item.IsSelected = resourceNode.IsSelected;
                                SelectedResourceNodes.Add(item);
                            }
                        }
                        else
                        {
                            item.IsSelected = resourceNode.IsSelected;
                            selectedResourceNodes.Remove(SelectedResourceNodes.FirstOrDefault(s => s.Resource.SiteUrl.Equals(item.Resource.SiteUrl)));
                        }

                        ResourceNode res = AllResources.FirstOrDefault(r => r.Resource.SiteUrl.Equals(item.Resource.SiteUrl));
                        if (res != null)
                        {
                            res.IsSelected = item.IsSelected;
                        }
                        CheckUncheckChildren(item);
                    }
                }
            }
        }

        #endregion

        #region TreeNodeExpanded

        public async void NodeExpanded(ResourceNode node)
        {
            try
            {
                // Children are fetched only on the first expansion and only when no other
                // operation is busy; otherwise a popup tree re-syncs the existing children.
                if (node.HasDummyChild && isBusy == false)
                {
                    InitializeCancellationToken();
                    isNodeExpandedBySource = true;
                    IsBusy = true;

                    // A Web node's children come from a request with no parent resource, while
                    // other types pass the node's own resource.
                    List<Resource> webResources = node.Resource.NodeType == SharePointSiteObject.Web ? await siteExplorerBase.LoadChildren(null, Connection)
                        : await siteExplorerBase.LoadChildren(node.Resource, Connection);

                    // The placeholder is assumed to be the first child.
                    node.Children.RemoveAt(0);
                    // CreateChildNode may select children and add them to SelectedResourceNodes
                    // when the parent is selected in popup mode.
                    List<ResourceNode> childs = webResources.Select(r => CreateChildNode(r, node)).ToList();
                    isSelectedNodesChanged = true;
                    IsBusy = true;
                    isNodeExpandedBySource = false;

                    node.Children.AddRange(childs);

                    AllResources.AddRange(childs.Where(s => !string.IsNullOrEmpty(s.Resource.SiteUrl)));
                }
                else if (IsFromPopup)
                {
                    isSelectedNodesChanged = true;
                    foreach (ResourceNode item in node.Children)
                    {
                        if (item.Resource.SiteUrl != null)
                        {
                            // A child is selected if its parent is selected with sub-webs allowed,
                            // or if its AllResources entry is selected.
                            item.IsSelected = (node.IsSelected && CanSelectSubWebs) ||
                                AllResources.FirstOrDefault(res => res.Resource.SiteUrl.Equals(item.Resource.SiteUrl)
                                && res.Resource.NodeType == item.Resource.NodeType).IsSelected;
                            if (item.IsSelected && !SelectedResourceNodes.Any(s => s.Resource.SiteUrl.Equals(item.Resource.SiteUrl)))
                            {
                                SelectedResourceNodes.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MigrationConfig.Logger.LogException(e);
                // The placeholder is swapped for an error node named by the message, so the
                // failure is shown under the expanded node.
                if (node.Children != null && node.Children.Count > 0)
                    node.Children.RemoveAt(0);
                node.Children.Add(new ResourceNode(new Resource(SharePointSiteObject.None) { Name = e.Message }, null, false));
            }
            finally
            {
                IsBusy = false;
                SelectedResouresCount = GetSelectedResourcesCount();
                isSelectedNodesChanged = false;
            }
        }

        private ResourceNode CreateChildNode(Resource r, ResourceNode node = null)
        {
            ResourceNode resource = new ResourceNode(r, node, true);
            // Adds a placeholder child unless the type is None, or ShowOnlySiteCollections is on
            // and the type is site-collection-like. For example, a Web gets one either way, and a
            // SiteCollection gets one only when ShowOnlySiteCollections is false.
            if (r.NodeType != SharePointSiteObject.None &&
                (!(r.NodeType == SharePointSiteObject.SiteCollection || r.NodeType == SharePointSiteObject.MultipleWeb
                || r.NodeType == SharePointSiteObject.TabularSite) || !ShowOnlySiteCollections))
            {
                resource.AddDummyChild();
            }
            // In a popup, a child of a selected parent inherits CanSelectSubWebs as its selection
            // and, when it has a site url, joins SelectedResourceNodes.
            if (node?.IsSelected == true && isFromPopup)
            {
                resource.IsSelected = CanSelectSubWebs;
                if (resource.IsSelected == true && resource.Resource.SiteUrl != null)
                    SelectedResourceNodes.Add(resource);
            }
            return resource;
        }

        #endregion

        #region SearchResources

        /// <summary>
        /// if we search any name then it will get searched from all nodes and if addtional node has been opened then it will get search in
        /// addtional nodes
        /// </summary>
        public void SearchTextChanged(string text)
        {
            if (!isFirstTimeSearched)
            {
                delayTimer.Elapsed += DelayTimer_Elapsed;
                isFirstTimeSearched = true;
            }
            // The first keystroke starts the timer. Later keystrokes stop and restart it,
            // resetting the one-second interval and making it one-shot, so the search runs one
            // second after the last keystroke.
            if (!delayTimer.Enabled)
            {
                delayTimer.Enabled = true;
            }
            else
            {
                delayTimer.AutoReset = false;
                delayTimer.Enabled = false;
                delayTimer.Enabled = true;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, because no
        /// SynchronizingObject is set, so the search runs off the calling thread.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            delayTimer.Enabled = false;
            SearchResources();
        }
        /// <summary>
        /// Can also be called directly; it first stops any pending debounced run.
        /// </summary>
        public void SearchResources()
        {
            delayTimer.Enabled = false;
            if (!string.IsNullOrEmpty(SearchText))
            {
                foreach (ResourceNode resource in Resources)
                {
                    // Top-level nodes with no match in their name or loaded subtree are hidden.
                    resource.CanHideNode = GetSearchNode(resource) == null;
                }
            }
            else
            {
                foreach (ResourceNode resource in Resources)
                {
                    VisibleAllNodes(resource);
                }
            }

            HasItems = Resources.Any(s => s.CanHideNode == false);
        }

        /// <summary>
        /// Unhides the node and its loaded descendants; nothing is done beneath a placeholder.
        /// </summary>
        private void VisibleAllNodes(ResourceNode resourceNode)
        {
            resourceNode.CanHideNode = false;

            if (resourceNode.HasDummyChild != true)
            {
                foreach (ResourceNode child in resourceNode.Children)
                {
                    VisibleAllNodes(child);
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring match via ToLower. Unloaded nodes match on their own name
        /// only. A loaded node survives if any descendant matches, and is then expanded; otherwise
        /// it survives only on its own name, and is then collapsed with all children unhidden.
        /// </summary>
        private ResourceNode GetSearchNode(ResourceNode resourceNode)
        {
            if (resourceNode.HasDummyChild == true)
            {
                if (!resourceNode.Resource.Name.ToLower().Contains(searchText.ToLower()))
                    return null;
            }
            else
            {
                foreach (ResourceNode node in resourceNode.Children)
                {
                    if (GetSearchNode(node) == null)
                    {
                        node.CanHideNode = true;
                    }
                    else
                    {
                        node.CanHideNode = false;
                        if (!resourceNode.IsNodeExpanded)
                            resourceNode.IsNodeExpanded = true;
                    }
                }
                // Also true for a loaded node with no children, since All is true on an empty
                // list. For example, with "Finance" holding "HR" and "Payroll", the search "pay"
                // hides HR and expands Finance, "fin" collapses Finance with both children shown,
                // and "xyz" returns null.
                if (resourceNode.Children.All(r => r.CanHideNode))
                {
                    if (!resourceNode.Resource.Name.ToLower().Contains(searchText.ToLower()))
                        return null;

                    resourceNode.IsNodeExpanded = false;
                    foreach (ResourceNode child in resourceNode.Children)
                    {
                        child.CanHideNode = false;
                    }
                }
            }
            return resourceNode;
        }

        #endregion

        /// <summary>
        /// Web applications are left out except for ASPOSE connections. Deduplication by ID at list
        /// level, or by SiteUrl otherwise, keeps the first entry per key before the IsSelected
        /// filter, so that entry's state decides.
        /// </summary>
        public List<Resource> GetSelectedResources()
        {
            return SelectedResourceNodes
                .Where(r => Connection.SPVersion == SharePointVersion.ASPOSE ||
                r.Resource.NodeType != SharePointSiteObject.WebApplication)
                .DistinctBy(r => (IsListLevel ? r.Resource.ID : r.Resource.SiteUrl)).Where(s => s.IsSelected)
                .Select(r => r.Resource).ToList();
        }

        /// <summary>
        /// Same filter and deduplication as GetSelectedResources, but over AllResources, keeping
        /// unselected entries.
        /// </summary>
        public List<Resource> GetUnSelectResources()
        {
             return AllResources
                .Where(r => Connection.SPVersion == SharePointVersion.ASPOSE ||
                r.Resource.NodeType != SharePointSiteObject.WebApplication)
                .DistinctBy(r => (IsListLevel ? r.Resource.ID : r.Resource.SiteUrl)).Where(s => !s.IsSelected)
                .Select(r => r.Resource).ToList();
        }

        private int GetSelectedResourcesCount()
        {
            return GetSelectedResources().Count;
        }

        /// <summary>
        /// Node-returning form of GetUnSelectResources, with the same filtering.
        /// </summary>
        public List<ResourceNode> GetUnSelectResourceNodes()
        {
            return AllResources
                .Where(r => Connection.SPVersion == SharePointVersion.ASPOSE ||
                r.Resource.NodeType != SharePointSiteObject.WebApplication)
                .DistinctBy(r => (IsListLevel ? r.Resource.ID : r.Resource.SiteUrl)).Where(s => !s.IsSelected).ToList();
        }

        /// <summary>
        /// True only for a central-admin, non-ASPOSE connection whose selected nodes are all web
        /// applications; an empty selection also yields true.
        /// </summary>
        public bool IsOnlyOnPromiseWebApplicationsSelected()
        {
            if (Connection == null)
                return false;

            if (Connection.IsCentralAdmin == false)
                return false;

            if (Connection.SPVersion == SharePointVersion.ASPOSE)
                return false;
            return !SelectedResourceNodes.Any(res => res.Resource.NodeType != SharePointSiteObject.WebApplication);
        }

        /// <summary>
        /// One url per distinct site collection among the deduplicated selected resources.
        /// </summary>
        public List<string> GetSiteCollectionUrls()
        {
            return GetSelectedResources().Select(s => s.SiteCollectionUrl).Distinct().ToList();
        }

        /// <summary>
        /// Captures the first root's SiteUrl before clearing, empties all node lists, and publishes
        /// a message with a null resource and an empty selection before reloading on the thread
        /// pool.
        /// </summary>
        public async void RefreshCollection()
        {
            string siteUrl = Resources?.FirstOrDefault()?.Resource?.SiteUrl;
            InitializeCancellationToken();
            AllResources.Clear();
            Resources?.Clear();
            SelectedResourceNodes.Clear();
            CanSelectAllList = false;

            SiteChangedMessage message = new SiteChangedMessage(null, CurrentWeb,
                                SelectedResourceNodes != null && SelectedResourceNodes.Count > 1, SelectedResourceNodes, ViewModelId);
            EventAggregator.PublishOnCurrentThread(message);

            await Task.Run(() =>
            {
                // At list level, lists are reloaded for the captured site; with no prior roots,
                // siteUrl is null and the root load runs instead.
                if ((IsListLevel) && siteUrl != null)
                {
                    // Resources was just cleared, so this sets the count to 0, which the getter
                    // reports as null.
                    SetSelectedCount();
                    LoadListResources(siteUrl);
                }
                else
                {
                    LoadRootResources();
                }
                // Both loaders are async void and return at their first await, so the search text
                // is cleared without waiting for the load to finish.
                SearchText = string.Empty;
            });
        }

        /// <summary>
        /// Lists of the site become flat top-level nodes created with false as the third argument;
        /// on failure, an error node replaces them.
        /// </summary>
        private async void LoadListResources(string siteUrl)
        {
            try
            {
                using (var securityMngr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    List<Resource> lists = (await securityMngr.GetLists(Connection, siteUrl)).Select(s => s.ToResource()).ToList();
                    Resources = new BindableCollection<ResourceNode>(lists.Select(s => new ResourceNode(s, null, false)));
                    RawResources = Resources.ToList();
                    AllResources.AddRange(Resources.Where(s => !string.IsNullOrEmpty(s.Resource.SiteUrl)));
                    HasItems = Resources.Any(s => s.CanHideNode == false);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                HasErrors = true;
                SetErrorResource(ex.Message);
                HasItems = Resources.Any(s => s.CanHideNode == false);
            }
        }

        /// <summary>
        /// Gives MigrationConfig a new token source at the start of each operation; the previous
        /// source is neither cancelled nor disposed here.
        /// </summary>
        private void InitializeCancellationToken()
        {
            MigrationConfig.cts = new CancellationTokenSource();
            MigrationConfig.CancellationToken = MigrationConfig.cts.Token;
        }

        /// <summary>
        /// Counts selected top-level nodes directly, without the filtering and deduplication of
        /// GetSelectedResourcesCount.
        /// </summary>
        private void SetSelectedCount()
        {
            SelectedResouresCount = Resources.Count(s => s.IsSelected);
        }

        /// <summary>
        /// Hands the url to the shell's default handler; failures are logged, and empty urls are
        /// never opened.
        /// </summary>
        public void OpenUrl(ResourceNode resource)
        {
            try
            {
                string url = getNodeRedirectUrl(resource);
                if (!string.IsNullOrEmpty(url))
                    System.Diagnostics.Process.Start(url);
            }
            catch (Exception e)
            {
                MigrationConfig.Logger.LogException(e);
            }
        }

        private string getNodeRedirectUrl(ResourceNode resource)
        {
            if (resource?.Resource != null)
            {
                // Error nodes give no url. Site-level types open their SiteUrl, and every other
                // type, such as lists and libraries, combines SiteUrl with its own Url.
                if (resource.Resource.NodeType == SharePointSiteObject.None)
                    return string.Empty;
                else if (resource.Resource.NodeType == SharePointSiteObject.WebApplication ||
                    resource.Resource.NodeType == SharePointSiteObject.Root ||
                    resource.Resource.NodeType == SharePointSiteObject.Web ||
                    resource.Resource.NodeType == SharePointSiteObject.SiteCollection ||
                    resource.Resource.NodeType == SharePointSiteObject.MultipleWeb ||
                    resource.Resource.NodeType == SharePointSiteObject.TabularSite)
                    return resource.Resource.SiteUrl;
                else
                   return SKHelper.UrlCombine(resource.Resource.SiteUrl, resource.Resource.Url);
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Applies the current CanSelectAllList value to every top-level node, then recomputes it
        /// from the result.
        /// </summary>
        public void SelectAllLists()
        {

            try
            {
                isSelectedNodesChanged = true;
                // Writes the field, so busy is turned on without a change notification; only the
                // reset below notifies.
                isBusy = true;
                foreach (ResourceNode resource in Resources)
                {
                    if (CanSelectAllList)
                    {
                        // When selecting, only nodes not yet selected are added, so no duplicates
                        // are appended.
                        if (!resource.IsSelected)
                        {
                            resource.IsSelected = CanSelectAllList;
                            SelectedResourceNodes.Add(resource);
                        }
                    }
                    else
                    {
                        resource.IsSelected = CanSelectAllList;
                        SelectedResourceNodes.Remove(SelectedResourceNodes.FirstOrDefault(s => s.Resource.ID.Equals(resource.Resource.ID)));
                    }
                    // Matched by ID only, with no type check, unlike ResourceNodeChecked.
                    AllResources.FirstOrDefault(r => r.Resource.ID.Equals(resource.Resource.ID)).IsSelected = resource.IsSelected;
                }
                CurrentResourceNode = AllResources.FirstOrDefault();
                CanSelectAllList = !Resources.Any(p => !p.IsSelected);
                isSelectedNodesChanged = false;
                IsBusy = false;
            }
            catch (Exception e)
            {
                MigrationConfig.Logger.LogException(e);
            }
            finally
            {
                SetSelectedCount();
            }
        }
    }
}
