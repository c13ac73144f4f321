using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// A SharePoint site explorer on one side of a screen: it lists the children (webs first, then
    /// lists and libraries) of the node it stands in (ActiveParent; the connection's root web while
    /// null), read through the loader the screen gives (ResourceExplorerBase.LoadChildren for the
    /// screen's connection). DrillDown enters a web, RollUp goes back to its parent, and the node
    /// the user picks is SelectedResource, which the screen watches through PropertyChanged.
    /// Where several nodes may be picked (AllowMultiResourceSelection; the source side by default)
    /// they are SelectedResources. Opening a list or library publishes a FetchListItemsMessage, on
    /// which the screen shows the list's items on this side. WebId is the id of the web the
    /// explorer stands in, which the migration names its source and target webs by.
    /// Nodes dragged from the other side's explorer and dropped here start the screen's copy
    /// (a DraggedMessage naming the dragged node's kind); the node dropped on becomes this side's pick.
    /// </summary>
    public class ResourceExplorerViewModel : ExplorerViewBase, IDropTarget
    {
        private readonly Func<Resource, Task<List<Resource>>> loadChildren;
        private BindableCollection<ResourceNode> resources = new BindableCollection<ResourceNode>();
        private ResourceNode selectedResource;
        private ResourceNode activeParent;
        private string siteUrl;
        private bool isSearchVisible = true;
        private BindableCollection<ResourceNode> selectedResources = new BindableCollection<ResourceNode>();
        private bool allowMultiResourceSelection;
        private string webId;

        public ResourceExplorerViewModel(IMigrationBaseFactory migrationBaseFactory, Func<Resource, Task<List<Resource>>> loadChildren, string siteUrl,
            IEventAggregator eventAggregator, Connection connection, ResourceExplorerType explorerType, ExplorerPosition position, Guid parentViewModelId)
            : base(migrationBaseFactory, eventAggregator, position, parentViewModelId)
        {
            this.loadChildren = loadChildren;
            Connection = connection;
            ExplorerType = explorerType;
            RootSiteUrl = SiteUrl = siteUrl;
            // Sources are picked several at a time (lists, webs to copy); a destination is one node.
            AllowMultiResourceSelection = position == ExplorerPosition.Source;
            // The root level (the connection's root web and its lists) is read at once.
            var _ = LoadResourcesAsync();
        }

        public Connection Connection { get; }

        public ResourceExplorerType ExplorerType { get; }

        /// <summary>The address the explorer started from (the connection's site).</summary>
        public string RootSiteUrl { get; }

        /// <summary>The address of the node the explorer stands in.</summary>
        public string SiteUrl
        {
            get => siteUrl;
            set { siteUrl = value; NotifyOfPropertyChange(() => SiteUrl); }
        }

        /// <summary>The title of the node the explorer stands in; the connection's site name at the root.</summary>
        public string SiteName => ActiveParent?.Resource?.Name ?? Connection?.SiteName;

        /// <summary>The children of ActiveParent as last read, unfiltered.</summary>
        public List<ResourceNode> RawResources { get; set; } = new List<ResourceNode>();

        /// <summary>The children of ActiveParent that match SearchText.</summary>
        public BindableCollection<ResourceNode> Resources
        {
            get => resources;
            set { resources = value; NotifyOfPropertyChange(() => Resources); }
        }

        /// <summary>The node the explorer stands in; null at the root.</summary>
        public ResourceNode ActiveParent
        {
            get => activeParent;
            private set
            {
                activeParent = value;
                NotifyOfPropertyChange(() => ActiveParent);
                NotifyOfPropertyChange(() => SiteName);
                NotifyOfPropertyChange(() => CanRollUp);
            }
        }

        /// <summary>The node the user picked in the list (a web, a list or a library).</summary>
        public ResourceNode SelectedResource
        {
            get => selectedResource;
            set
            {
                selectedResource = value;
                NotifyOfPropertyChange(() => SelectedResource);
                // A node picked on its own (a single click, a single-selection list) is the whole selection.
                if (value == null ? SelectedResources.Count > 0 : !SelectedResources.Contains(value))
                    SetSelection(value == null ? new List<ResourceNode>() : new List<ResourceNode> { value });
            }
        }

        /// <summary>Every node the user picked; one at most unless AllowMultiResourceSelection.</summary>
        public BindableCollection<ResourceNode> SelectedResources
        {
            get => selectedResources;
            private set { selectedResources = value; NotifyOfPropertyChange(() => SelectedResources); NotifyOfPropertyChange(() => SelectedItemsCount); }
        }

        /// <summary>How many nodes are picked.</summary>
        public int SelectedItemsCount => SelectedResources?.Count ?? 0;

        /// <summary>Whether several nodes may be picked at once.</summary>
        public bool AllowMultiResourceSelection
        {
            get => allowMultiResourceSelection;
            set
            {
                allowMultiResourceSelection = value;
                NotifyOfPropertyChange(() => AllowMultiResourceSelection);
                if (!value && SelectedResources.Count > 1)
                    SetSelection(SelectedResources.Take(1).ToList());
            }
        }

        /// <summary>The id of the web the explorer stands in; null at a farm's or web application's level.</summary>
        public string WebId
        {
            get => webId;
            set { webId = value; NotifyOfPropertyChange(() => WebId); }
        }

        /// <summary>Whether the explorer stands in a my site (a personal site, or the my site collection that holds them).</summary>
        public bool IsMySite => ActiveParent?.Resource?.NodeType == SharePointSiteObject.MySite || ActiveParent?.Resource?.NodeType == SharePointSiteObject.PersonalSite;

        /// <summary>Whether the explorer stands in the web application that hosts the my sites (its children are my sites).</summary>
        public bool IsMySiteHost => ActiveParent?.Resource?.NodeType == SharePointSiteObject.SPWebApplication
            && RawResources.Any(r => r.Resource?.NodeType == SharePointSiteObject.MySite || r.Resource?.NodeType == SharePointSiteObject.PersonalSite);

        /// <summary>Whether the search box shows; a screen that needs no search turns it off.</summary>
        public bool IsSearchVisible
        {
            get => isSearchVisible;
            set { isSearchVisible = value; NotifyOfPropertyChange(() => IsSearchVisible); }
        }

        public bool CanRollUp => ActiveParent != null;

        /// <summary>The list's selection changed: the picked nodes (only the first when several may not be picked).</summary>
        public void OnResourcesSelected(IList selected)
        {
            var nodes = selected?.OfType<ResourceNode>().ToList() ?? new List<ResourceNode>();
            SetSelection(AllowMultiResourceSelection ? nodes : nodes.Take(1).ToList());
        }

        /// <summary>
        /// Enters a node that holds children (a web application, site, web or group site) and lists
        /// them; a list or library is opened instead: the screen shows its items.
        /// </summary>
        public async Task DrillDown(ResourceNode node)
        {
            if (node?.Resource == null)
                return;
            if (node.Resource.NodeType == SharePointSiteObject.List || node.Resource.NodeType == SharePointSiteObject.Library)
            {
                OpenList(node);
                return;
            }
            if (!CanDrillDown(node.Resource))
                return;
            ActiveParent = node;
            SiteUrl = string.IsNullOrEmpty(node.Resource.SiteUrl) ? SiteUrl : node.Resource.SiteUrl;
            await LoadResourcesAsync();
        }

        /// <summary>Goes back to the parent of the node the explorer stands in.</summary>
        public async Task RollUp()
        {
            if (ActiveParent == null)
                return;
            ActiveParent = ActiveParent.Parent;
            SiteUrl = ActiveParent?.Resource?.SiteUrl ?? RootSiteUrl;
            await LoadResourcesAsync();
        }

        /// <summary>Reads the children of the node the explorer stands in again.</summary>
        public Task RefreshCollection()
        {
            return LoadResourcesAsync();
        }

        /// <summary>Shows the read children whose name holds SearchText (all of them when it is empty).</summary>
        public override void Search()
        {
            var raw = RawResources ?? new List<ResourceNode>();
            var matching = string.IsNullOrWhiteSpace(SearchText)
                ? raw
                : raw.Where(r => r.Resource?.Name?.IndexOf(SearchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            Resources = new BindableCollection<ResourceNode>(matching);
            HasItems = Resources.Count > 0;
        }

        /// <summary>Asks the screen that owns the explorer to show the list's items on this side.</summary>
        private void OpenList(ResourceNode node)
        {
            EventAggregator?.PublishOnUIThread(new FetchListItemsMessage
            {
                ViewModelId = ParentViewModelId,
                ExplorerPosition = Position,
                List = node.Resource,
                CurrentSiteUrl = string.IsNullOrEmpty(node.Resource.SiteUrl) ? SiteUrl : node.Resource.SiteUrl
            });
        }

        private void SetSelection(List<ResourceNode> nodes)
        {
            SelectedResources = new BindableCollection<ResourceNode>(nodes);
            // SelectedResource stays one of the picked nodes (the first when it no longer is).
            if (selectedResource != null ? !nodes.Contains(selectedResource) : nodes.Count > 0)
            {
                selectedResource = nodes.FirstOrDefault();
                NotifyOfPropertyChange(() => SelectedResource);
            }
        }

        /// <summary>
        /// The id of the web the explorer stands in: an entered site or web is its own node's id;
        /// otherwise (the connection's root, a group site) the web at SiteUrl is read. A farm or
        /// web application level has no web.
        /// </summary>
        private async Task<string> ReadWebIdAsync()
        {
            var parent = ActiveParent?.Resource;
            if (parent != null && (parent.NodeType == SharePointSiteObject.Site || parent.NodeType == SharePointSiteObject.Web) && !string.IsNullOrEmpty(parent.ID))
                return parent.ID;
            if (parent?.NodeType == SharePointSiteObject.SPWebApplication || (parent == null && Connection?.IsCentralAdmin == true) || Connection == null)
                return null;
            try
            {
                using (var provider = new SPDataProvider(Connection, SiteUrl, MigrationBaseFactory))
                    return (await Task.Run(() => provider.GetWeb()))?.Id;
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex, "");
                return null;
            }
        }

        private static bool CanDrillDown(Resource resource)
        {
            switch (resource.NodeType)
            {
                case SharePointSiteObject.SPWebApplication:
                case SharePointSiteObject.Site:
                case SharePointSiteObject.Web:
                case SharePointSiteObject.O365Group:
                case SharePointSiteObject.O365SiteChannel:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads the children of ActiveParent. The loader answers a failure with one node of type
        /// None whose name is the message: the explorer then shows that message and HasErrors.
        /// </summary>
        private async Task LoadResourcesAsync()
        {
            IsBusy = true;
            SelectedResource = null;
            try
            {
                var children = await loadChildren(ActiveParent?.Resource) ?? new List<Resource>();
                var error = children.FirstOrDefault(r => r.NodeType == SharePointSiteObject.None);
                HasErrors = error != null;
                NoItemsText = error != null ? error.Name : "No items found";
                RawResources = children.Where(r => r.NodeType != SharePointSiteObject.None)
                    .Select(r => new ResourceNode(r, ActiveParent)).ToList();
                WebId = HasErrors ? null : await ReadWebIdAsync();
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex, "");
                HasErrors = true;
                NoItemsText = ex.Message;
                RawResources = new List<ResourceNode>();
            }
            finally
            {
                IsBusy = false;
            }
            Search();
        }

        /// <summary>The Properties button: the screen shows the selected list's or library's properties, read with this explorer's connection.</summary>
        public void ViewItemDetailsDialog()
        {
            var resource = SelectedResource?.Resource;
            if (resource != null && (resource.NodeType == SharePointSiteObject.List || resource.NodeType == SharePointSiteObject.Library))
                EventAggregator?.PublishOnUIThread(new ShowSiteItemPropertiesMessage { Item = resource, ObjectType = resource.NodeType, ViewModelId = ParentViewModelId, Connection = Connection });
        }

        /// <summary>Nodes of another explorer's drag are taken; a drag that started here is not.</summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (!IsDragSource && DraggedNodes(dropInfo.Data).Count > 0)
                dropInfo.Effects = System.Windows.DragDropEffects.Copy;
        }

        public void Drop(IDropInfo dropInfo)
        {
            var dragged = DraggedNodes(dropInfo.Data);
            if (IsDragSource || dragged.Count == 0)
                return;
            if (dropInfo.TargetItem is ResourceNode target)
                OnResourcesSelected(new List<ResourceNode> { target });
            EventAggregator?.PublishOnUIThread(new DraggedMessage { ViewModelId = ParentViewModelId, SharePointSiteObject = dragged[0].Resource.NodeType });
        }

        private static List<ResourceNode> DraggedNodes(object data)
        {
            return data is ResourceNode node ? new List<ResourceNode> { node } : (data as IEnumerable)?.OfType<ResourceNode>().ToList() ?? new List<ResourceNode>();
        }
    }
}
