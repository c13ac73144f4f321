/*
 * Drives a governance reports dashboard: it builds report tiles for the selected resources, fills
 * the headline counts beside them, and opens a detailed grid when a tile is drilled into.
 * LoadWidgetsAsync is the main path: it releases the old tiles, creates an AnalyticsBaseScreen for
 * the current resources and filter, and adds built-in tiles chosen by filter type and single-site
 * selection. It then loads tenant and site counts and appends saved program-report graphs from the
 * graph store. All tiles live in GraphItems, which the add, edit, delete, drag-and-drop and
 * message handlers change in place, matching tiles by ID or report item type. Drill-down runs from
 * ViewAllMessage through PrepareGridControlBase, which picks a grid view model and records the
 * path in BreadCrumbs; SwitchScreen returns to the top level.
 */
#region Namespaces

using Autofac;
using AutoMapper;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Helper;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.ChartCore;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls;
using Cyrenex.SPMigrator.WPF.App.Governance.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages;
using Cyrenex.SPMigrator.WPF.App.Governance.Reports;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SKGovernance.Services;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.DashBoard;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Graphs;
using Cyrenex.SKGovernance.Services.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SKGovernanceService = Cyrenex.SKGovernance.Services;
#endregion


namespace Cyrenex.SPMigrator.WPF.App.Governance {
    /// <summary>
    /// Dashboard view model that handles view-all, maximize, report-item and edit messages from its
    /// tiles and takes dropped tiles to reorder them. Most handlers act only when the message
    /// carries this instance's ViewModelId, so several dashboards can share one event aggregator.
    /// </summary>
    public class DashboardViewModel : GovernanceAnalyticsBase, IHandle<ViewAllMessage>, IHandle<MaximizeViewMessage>, IHandle<ReportItemTypeMessage>, IHandle<EditViewMessage>,IDropTarget {
        #region Fields

        /// <summary>
        /// Shows the add, edit, confirm and maximize popups modally over this view model.
        /// </summary>
        private readonly IMetroDialogManager _dialogManager;
        /// <summary>
        /// Set as the ViewModelId of every ReportItemTypeMessage this dashboard publishes, so the
        /// message goes to the parent screen rather than to this dashboard.
        /// </summary>
        private readonly Guid _parentId;
        /// <summary>
        /// Backing fields for the headline counts; the Fetch methods fill them, and the properties
        /// below raise change notifications so bound tiles update.
        /// </summary>
        private int inActivityListsLibrariesCount;
        private int usersCount;
        private int activeSites;

        /// <summary>
        /// Held as long, as is size, because activity totals and storage in bytes can exceed the
        /// int range.
        /// </summary>
        private long activitiesCount;
        private int externalUsersCount;
        private int sitesCount;
        private int subsitesCount;
        private long size;
        private int inActivitySitesCount;
        private int listsCount;
        private int librariesCount;
        private int totalItemsCount;
        /// <summary>
        /// Tiles shown on the dashboard, in display order; ReleaseWidgets replaces the whole
        /// collection, and the other methods add, remove or move items in it.
        /// </summary>
        private BindableCollection<GraphItem> graphItems;
        /// <summary>
        /// Built anew on each LoadWidgetsAsync for the current resources and audit filter;
        /// PrepareGetGraphItem and PrepareDBGraphItems both need it set before they run.
        /// </summary>
        private AnalyticsBaseScreen _analyticsBaseScreen;
        private string _tenantId;
        bool isSingleSiteSelected;
        private bool _isManuallyLoaded;
        #endregion

        #region Properties

        /// <summary>
        /// Count of the lists GetListsWithNoActivities returns for the current resources and audit
        /// filter.
        /// </summary>
        public int InActivityListsLibrariesCount {
            get {
                return inActivityListsLibrariesCount;
            }
            set {
                inActivityListsLibrariesCount = value;
                NotifyOfPropertyChange(() => InActivityListsLibrariesCount);
            }
        }

        public int UsersCount {
            get {
                return usersCount;
            }
            set {
                usersCount = value;
                NotifyOfPropertyChange(() => UsersCount);
            }
        }

        public int ActiveSites {
            get {
                return activeSites;
            }
            set {
                activeSites = value;
                NotifyOfPropertyChange(() => ActiveSites);
            }
        }

        /// <summary>
        /// Number of activities for the current resources within the audit filter's date range.
        /// </summary>
        public long ActivitiesCount {
            get {
                return activitiesCount;
            }
            set {
                activitiesCount = value;
                NotifyOfPropertyChange(() => ActivitiesCount);
            }
        }

        /// <summary>
        /// Count GetExternalPrincipalsCount returns for the current resources.
        /// </summary>
        public int ExternalUsersCount {
            get {
                return externalUsersCount;
            }
            set {
                externalUsersCount = value;
                NotifyOfPropertyChange(() => ExternalUsersCount);
            }
        }

        public int SitesCount {
            get {
                return sitesCount;
            }
            set {
                sitesCount = value;
                NotifyOfPropertyChange(() => SitesCount);
            }
        }

        public int SubsitesCount {
            get {
                return subsitesCount;
            }
            set {
                subsitesCount = value;
                NotifyOfPropertyChange(() => SubsitesCount);
            }
        }

        /// <summary>
        /// Total site storage from GetSitesTotalStorage for the current resources.
        /// </summary>
        public long Size {
            get {
                return size;
            }
            set {
                size = value;
                NotifyOfPropertyChange(() => Size);
            }
        }

        /// <summary>
        /// Sites minus recently active sites; set only when the filter type is Sites.
        /// </summary>
        public int InActivitySitesCount {
            get {
                return inActivitySitesCount;
            }
            set {
                inActivitySitesCount = value;
                NotifyOfPropertyChange(() => InActivitySitesCount);
            }
        }

        public int ListsCount {
            get {
                return listsCount;
            }
            set {
                listsCount = value;
                NotifyOfPropertyChange(() => ListsCount);
            }
        }

        public int LibrariesCount {
            get {
                return librariesCount;
            }
            set {
                librariesCount = value;
                NotifyOfPropertyChange(() => LibrariesCount);
            }
        }

        /// <summary>
        /// Item count from the same GetListAndLibrariesCount call that fills ListsCount and
        /// LibrariesCount.
        /// </summary>
        public int TotalItemsCount {
            get {
                return totalItemsCount;
            }
            set {
                totalItemsCount = value;
                NotifyOfPropertyChange(() => TotalItemsCount);
            }
        }

        public BindableCollection<GraphItem> GraphItems {
            get {
                return graphItems;
            }
            set {
                graphItems = value;
                NotifyOfPropertyChange(() => GraphItems);
            }
        }

        /// <summary>
        /// Setting this also switches SingleSiteSelectedWidgetsVisibility, so tiles bound to it
        /// show only when one site is chosen.
        /// </summary>
        public bool IsSingleSiteSelected {
            get {
                return isSingleSiteSelected;
            }
            set {
                isSingleSiteSelected = value;
                SingleSiteSelectedWidgetsVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                NotifyOfPropertyChange(() => IsSingleSiteSelected);
            }
        }

        public Visibility SingleSiteSelectedWidgetsVisibility {
            get { return singleSiteSelectedWidgetsVisibility; }
            set {
                singleSiteSelectedWidgetsVisibility = value;
                NotifyOfPropertyChange(() => SingleSiteSelectedWidgetsVisibility);
            }
        }
        Visibility singleSiteSelectedWidgetsVisibility = Visibility.Collapsed;

        #endregion

        #region Constructor

        /// <summary>
        /// Sets up the starting state: the filter choices leave out Libraries, the breadcrumb trail
        /// holds only the Reports crumb marked as last, the tile list starts empty and the global
        /// filters are shown. No tiles load here; InitializeAsync or RefreshScreen does that.
        /// </summary>
        public DashboardViewModel(Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, List<SMResource> listResources, List<SMResource> siteResurces, Connection connection, string tenantId, IMetroDialogManager dialogManager) : base(governanceBaseFactory, eventAggregator, connection, listResources, siteResurces) {
            _parentId = parentId;
            _tenantId = tenantId;
            Connection = connection;
            _isManuallyLoaded = true;
            _isManuallyLoaded = false;
            // Every ResourseFilterType value except Libraries is offered in the filter list.
            ResourseFilterTypes = Enum.GetValues(typeof(ResourseFilterType)).Cast<ResourseFilterType>().Where(s => s != ResourseFilterType.Libraries).ToList();
            BreadCrumbs = new BindableCollection<BreadCrumb> { new BreadCrumb { EnumName = GovernanceTabs.Reports, Name = GovernanceTabs.Reports.ToString(), IsLastRecord = true } };
            GraphItems = new BindableCollection<GraphItem>();
            GlobalFiltersVisibility = Visibility.Visible;
            _dialogManager = dialogManager;
        }

        #endregion
        #region Methods

        /// <summary>
        /// First load of the tiles, with _isManuallyLoaded set only while the load runs.
        /// </summary>
        public async Task InitializeAsync() {
            _isManuallyLoaded = true;
            await LoadWidgetsAsync();
            _isManuallyLoaded = false;
        }

        /// <summary>
        /// Full reload after a resource or filter change: it clears the changed flag, rebuilds the
        /// child configuration, then decides single-site mode before LoadWidgetsAsync reads it to
        /// choose tile kinds.
        /// </summary>
        public override async void RefreshScreen() {
            IsResourceSelectionChanged = false;
            InitializeChildConfig(GovernanceConfig);
            // Single-site mode needs exactly one selected name and the Sites filter; for example,
            // one selected team under another filter type stays in multi-site mode.
            IsSingleSiteSelected = SelectedResourceNames?.Count == 1 && SelectedResourseFilterType == ResourseFilterType.Sites;
            await LoadWidgetsAsync();
        }
        /// <summary>
        /// Reloads only if ResourceSelectionChanged marked a change since the last refresh, so
        /// closing the selector without changes costs no reload.
        /// </summary>
        public void RefreshDashboardScreen() {
            if (IsResourceSelectionChanged) {
                IsAnyResourceSelected = SelectedResourceNames?.Count > 0;
                RefreshScreen();
            }
        }
        /// <summary>
        /// Stops the inner control from consuming the wheel and raises a fresh MouseWheel event on
        /// its parent, so scrolling over a tile still scrolls the surrounding view.
        /// </summary>
        public void PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // The Handled check keeps the re-raised event from being handled again when it bubbles
            // back through this handler.
            if (!e.Handled) {
                e.Handled = true;

                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent, Source = sender };

                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);

            }
        }

        /// <summary>
        /// Only marks the selection as changed; RefreshDashboardScreen does the reload.
        /// </summary>
        public void ResourceSelectionChanged() {
            IsResourceSelectionChanged = true;
        }


        /// <summary>
        /// Rebuilds the whole dashboard for the current selection. Resources are read off the UI
        /// thread; when none are selected, the tiles stay cleared and no counts are fetched. Any
        /// exception is logged and the busy flag is cleared.
        /// </summary>
        public async Task LoadWidgetsAsync() {
            try {
                // Old tiles are unsubscribed and dropped first, so a reload never shows tiles from
                // the previous selection.
                ReleaseReportsResources();
                IsBusy = true;
                var resources = await Task.Run(() => GetSMResources());
                if (resources.Count > 0) {
                    // One AnalyticsBaseScreen per load, built with the current resources and audit
                    // filter, produces every built-in tile below.
                    _analyticsBaseScreen = new AnalyticsBaseScreen(ViewModelId,GovernanceBaseFactory, EventAggregator, resources,ReportModule.Audit, Connection, FillAndGetAuditFilter());
                    // The site active-status tile and the 30-day recent-activity tile are added
                    // only under the Sites filter.
                    if (SelectedResourseFilterType == ResourseFilterType.Sites) {
                        GraphItems.Add(PrepareGetGraphItem(ChartControlType.Text, ReportItemType.SPSiteActiveStatus, ReportModule.SPListAnalytics));
                        GraphItems.Add(PrepareGetGraphItem(ChartControlType.Flower, ReportItemType.RecentSitesActivities, ReportModule.SPListAnalytics, new AuditFilter { DateFilter = DateFilter.Last30Days }));
                    }
                    GraphItems.Add(PrepareGetGraphItem(ChartControlType.Text, ReportItemType.Users, ReportModule.PrgmReports));
                    // In single-site mode the flower tile and the detail tile turn to the site's
                    // webs and details instead of the list of sites.
                    GraphItems.Add(PrepareGetGraphItem(ChartControlType.Flower, IsSingleSiteSelected ? ReportItemType.SMWeb : ReportItemType.SMSites, ReportModule.Audit));
                    GraphItems.Add(PrepareGetGraphItem(ChartControlType.DetailText, IsSingleSiteSelected ? ReportItemType.SiteDetailsForSingleSite : ReportItemType.SiteTypeAndStorage, ReportModule.PrgmReports));
                    if (IsSingleSiteSelected) {
                        GraphItems.Add(PrepareGetGraphItem(ChartControlType.DetailText, ReportItemType.AllListsFromSites, ReportModule.SPListAnalytics));
                        GraphItems.Add(PrepareGetGraphItem(ChartControlType.DetailText, ReportItemType.SMWebSecurityDetails, ReportModule.PrgmReports));
                    } else {
                        GraphItems.Add(PrepareGetGraphItem(default(ChartControlType), ReportItemType.AdminCollectionCount, ReportModule.SPListAnalytics));
                    }
                    GraphItems.Add(PrepareGetGraphItem(ChartControlType.Bar,ReportItemType.ReportOnLastActivity,ReportModule.Audit));
                    // A kind no widget is built for (Text, Flower, DetailText, the admin
                    // collection count's) gives a tile with no screen, which is not shown.
                    GraphItems.RemoveRange(GraphItems.Where(s => s.Screen == null).ToList());
                    // Counts are fetched after the tiles exist; the tenant counts come first
                    // because the site counts do not depend on them.
                    await FetchTenantSiteObjectsCounts();
                    await FetchSiteObjectsCounts();
                    // Saved graphs of the PrgmReports module are appended after the built-in
                    // tiles.
                    PrepareDBGraphItems();
                }
            } catch (Exception e) {
                GovernanceConfig.Logger.LogException(e);
            } finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Wraps one chart built by _analyticsBaseScreen in a tile tagged with this dashboard's
        /// ViewModelId and the report item type, which Drop and the drill-down later use to find
        /// it. The audit filter is passed only for tiles that need their own date range.
        /// </summary>
        private GraphItem PrepareGetGraphItem(ChartControlType chartControlType, ReportItemType reportItemType, ReportModule reportModule, AuditFilter auditFilter = null) {
            return new GraphItem() {
                ChartControlType = chartControlType,
                Screen = _analyticsBaseScreen.GenerateChartControl(chartControlType,reportItemType, reportModule, auditFilter),
                ID = ViewModelId,
                ReportItemType = reportItemType
            };
        }

        /// <summary>
        /// Reads the stored graphs, keeps those of the PrgmReports module, gives each the
        /// dashboard's current date filter, and appends a tile for each one that builds. Tiles are
        /// added one by one as each graph finishes, and each is tagged BasicLevel so a click opens
        /// the custom-chart grid.
        /// </summary>
        private async void PrepareDBGraphItems() {
            try {
                IsBusy = true;
                using (var chartManager = GovernanceBaseFactory.GetInstance<IGraphManager>()) {
                    var graphs = await chartManager.GetGraphsAsync();
                    foreach (var item in graphs?.Where(s => s.ReportModule == ReportModule.PrgmReports)) {
                        var filter = FillAndGetAuditFilter();
                        item.DateFilter = filter.DateFilter;
                        // A missing from or to date in the filter becomes the current time, so
                        // each stored graph always gets both dates.
                        item.FromDate = filter.FromDateTime ?? DateTime.Now;
                        item.ToDate = filter.ToDateTime ?? DateTime.Now;
                        var graphItem = await _analyticsBaseScreen.GenerateGraphCore(item);
                        // A graph that fails to build is skipped rather than added as an empty
                        // tile.
                        if (graphItem != null && GraphItems != null) {
                            GraphItems.Add(new GraphItem {
                                Screen = graphItem,
                                ID = graphItem.ViewModelId,
                                ChartControlType = graphItem.GraphContext.WidgeType,
                                ReportItemType = ReportItemType.BasicLevel,
                            });
                        }
                    }
                }
            } catch (Exception e) {
                GovernanceConfig.Logger.LogException(e);
            } finally {
                IsBusy = false;
            }
        }

        private void ReleaseReportsResources() {
            ReleaseWidgets();
        }

        /// <summary>
        /// Each tile screen kind is unsubscribed from its event aggregator and has the aggregator
        /// reference cleared, so dropped tiles stop reacting to messages. The collection is then
        /// replaced rather than cleared.
        /// </summary>
        private void ReleaseWidgets() {
            if(GraphItems != null) {
                foreach (GraphItem item in graphItems) {
                    if (item.Screen is GridControlBase gridControlBase) {
                        gridControlBase.EventAggregator?.Unsubscribe(gridControlBase);
                        gridControlBase.EventAggregator = null;
                    } else if(item.Screen is ChartControlsBaseScreen chart) {
                        chart.EventAggregator?.Unsubscribe(chart);
                        chart.EventAggregator = null;
                    }else if (item.Screen is ChartCoreViewModel chartcore) {
                        chartcore.EventAggregator?.Unsubscribe(chartcore);
                        chartcore.EventAggregator = null;
                    }
                }
                GraphItems = new BindableCollection<GraphItem>();
            }
        }

        /// <summary>
        /// Fills the user, activity, site, external user, subsite and storage counts one after
        /// another from IStatistics. A failure is logged and stops the sequence, so counts not yet
        /// reached keep their previous values.
        /// </summary>
        private async Task FetchTenantSiteObjectsCounts() {
            try {
                // The audit filter is read once so the activity count and the active-site lookup
                // use the same date range.
                var auditFilter = FillAndGetAuditFilter();
                var resources = await Task.Run(() => GetSMResources());
                if (resources.Count > 0) {
                    IStatistics statisticts = GovernanceBaseFactory.GetInstance<IStatistics>();
                    UsersCount = await statisticts.GetActiveUsers(resources);
                    ActivitiesCount = await statisticts.GetActivitiesCount(resources, auditFilter);
                    SitesCount = await statisticts.GetSitesCount(resources);
                    // The true argument is passed through to GetExternalPrincipalsCount for the
                    // external principal count.
                    ExternalUsersCount = await statisticts.GetExternalPrincipalsCount(resources, true);
                    SubsitesCount = await statisticts.GetWebsCount(resources);
                    Size = await statisticts.GetSitesTotalStorage(resources);

                    if (SelectedResourseFilterType == ResourseFilterType.Sites) {
                        using (ISiteAnalytics listAnalytics = GovernanceBaseFactory.GetInstance<ISiteAnalytics>()) {
                            ActiveSites = (await listAnalytics.GetRecentActiveSites(resources, auditFilter)).Count;
                            // ActiveSites holds the count of sites GetRecentActiveSites returns
                            // (active in the period), and InActivitySitesCount is the remainder.
                            // For example, 40 sites with 12 returned gives 28 inactive. Both keep
                            // their previous values when the filter is not Sites.
                            InActivitySitesCount = SitesCount - ActiveSites;
                        }
                    }
                }
            } catch (Exception e) {
                GovernanceConfig.Logger.LogException(e);
            }
        }

        /// <summary>
        /// Fills the list, library and item counts from one GetListAndLibrariesCount call, then
        /// counts the lists with no activity under the current audit filter. An exception is logged
        /// and leaves any counts not yet set unchanged.
        /// </summary>
        private async Task FetchSiteObjectsCounts() {
            try {
                IStatistics statisticts = GovernanceBaseFactory.GetInstance<IStatistics>();
                var resources = await Task.Run(() => GetSMResources());
                if (resources.Count > 0) {

                    var spWeb = await statisticts.GetListAndLibrariesCount(resources);
                    ListsCount = spWeb.ListsCount;
                    LibrariesCount = spWeb.LibraryCount;
                    TotalItemsCount = spWeb.ItemsCount;
                    using (IListAnalytics listAnalytics = GovernanceBaseFactory.GetInstance<IListAnalytics>()) {
                        InActivityListsLibrariesCount = (await listAnalytics.GetListsWithNoActivities(resources, FillAndGetAuditFilter())).Count;
                    }
                }
            } catch (Exception e) {
                GovernanceConfig.Logger.LogException(e);
            }

        }

        /// <summary>
        /// Filter changes reload every tile; the busy flag is also set here so it covers the whole
        /// reload.
        /// </summary>
        public override async void FilterResources() {
            try {
                IsBusy = true;
                await LoadWidgetsAsync();
            } catch (Exception e) {
                GovernanceConfig.Logger.LogException(e);
            } finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Breadcrumb click: clicking the last crumb does nothing; otherwise the trail is cut back
        /// to the root crumb, the view-all work is cancelled, and the global filters return in
        /// place of the detail view.
        /// </summary>
        public void SwitchScreen(BreadCrumb breadCrumb) {
            try {
                // Crumbs are compared by enum name text, ignoring case, because the crumbs hold
                // different enum types (GovernanceTabs at the root, ReportItemType for a
                // drill-down).
                if (string.Equals(breadCrumb.EnumName.ToString(), BreadCrumbs.LastOrDefault().EnumName.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    return;

                Enum actualEnum = breadCrumb.EnumName;
                // The trail holds at most two crumbs, the root and one drill-down, so removing
                // index 1 returns to the root.
                if (BreadCrumbs.Count > 1) {
                    BreadCrumbs.RemoveAt(1);
                    BreadCrumbs[0].IsLastRecord = true;
                }
                CancelViewAllScreenMethods();
                GlobalFiltersVisibility = Visibility.Visible;
                DetailedViewVisibility = Visibility.Collapsed;
                // On Click CrumbReset the token
                InitializeToken();
            } catch (Exception e) {
                GovernanceConfig.Logger.LogException(e);
            }
        }

        /// <summary>
        /// A card click is handled as a Detail view-all for this dashboard, carrying the current
        /// resources and date selection, so it opens the same grid a chart's view-all would.
        /// </summary>
        public void OnCardClicked(ReportItemType reportItemType) {
            Handle(new ViewAllMessage {
                ReportItemType = reportItemType,
                ChartControlType = ChartControlType.Detail,
                ChildViewModelId = ViewModelId,
                ViewModel = ViewModelId,
                SelectedResources = GetSMResources(),
                SelectedDateFilter = SelectedDateFilter,
                ToDate = ToDate,
                FromDate = FromDate
            });
        }

        /// <summary>
        /// Opens the detail grid for a drilled-into tile: it adds a breadcrumb, builds a separate
        /// configuration for the view-all screen, chooses a grid view model by report item type
        /// and, for custom charts, by the graph's report type and ReportOn, then generates it in
        /// view-all mode.
        /// </summary>
        private async Task PrepareGridControlBase(ViewAllMessage message) {
            // Built-in kinds are named by their enum description; custom charts (BasicLevel) have
            // no fitting description, so the chart's own name is used.
            AddBreadCrumbItem(new BreadCrumb { EnumName = message.ReportItemType, Name = message.ReportItemType != ReportItemType.BasicLevel ? message.ReportItemType.GetEnumDescription() : message.CustomChartName, IsLastRecord = true });
            // The view-all grid gets its own configuration package from a new factory, kept in
            // _viewAllGovernanceConfig, instead of the dashboard's configuration.
            var governanceFactory = InitializeAndGetFactory(GovernanceConfig);
            _viewAllGovernanceConfig = governanceFactory.GovernanceConfigPackage;
            switch (message.ReportItemType) {
                case ReportItemType.Users:
                case ReportItemType.RecentActivities:
                case ReportItemType.ReportOnLastActivity:
                case ReportItemType.SiteTypeAndStorage:
                case ReportItemType.SMWebSecurityDetails:
                case ReportItemType.SiteDetailsForSingleSite:
                    GridControlBase = new AuditReportGridControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, ReportModule.Audit, message.SelectedResources, Connection,viewFilterText:message.FilterText, activityName:message.ActivityName);
                    break;
                case ReportItemType.SMSites:
                case ReportItemType.SPSiteActiveStatus:
                case ReportItemType.ActiveSites:
                case ReportItemType.RecentSiteActivities:
                case ReportItemType.AllSitesList:
                    GridControlBase = new SPSiteGridChartControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, ReportModule.SPListAnalytics, message.SelectedResources, Connection) { ViewFilterText = message.FilterText };
                    break;
                case ReportItemType.SMWeb:
                    // The web grid is always opened on RecentWebActivities, not on SMWeb itself.
                    GridControlBase = new SMWebGridChartControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, ReportItemType.RecentWebActivities, ReportModule.SPListAnalytics, message.SelectedResources, Connection);
                    break;
                case ReportItemType.AdminCollectionCount:
                case ReportItemType.RecentSitesActivities:
                case ReportItemType.RecentWebActivities:
                    GridControlBase = new SP0365TeanantGridViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, ReportModule.SPListAnalytics, message.SelectedResources, Connection) { ViewFilterText = message.FilterText };
                    break;
                case ReportItemType.AllListsFromTeam:
                case ReportItemType.AllListsFromSite:
                case ReportItemType.AllListsFromSites:
                case ReportItemType.SiteNoActivities:
                case ReportItemType.TeamsNoActivities:
                case ReportItemType.InActiveListsLibraries:
                    GridControlBase = new SPListPropertiesGridControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType == ReportItemType.AllListsFromSites ? ReportItemType.AllListsFromSites : message.ReportItemType, ReportModule.ListAnalytics, message.SelectedResources, Connection) { ViewFilterText = message.FilterText };
                    break;
                case ReportItemType.Logins:
                case ReportItemType.PermissionLevels:
                    GridControlBase = new UserStatisticsGridControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, ReportModule.Audit, message.SelectedResources,Connection);
                    break;
                case ReportItemType.InActiveSites:
                    GridControlBase = new SMWebGridChartControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, ReportModule.SPListAnalytics, message.SelectedResources, Connection);
                    break;
                case ReportItemType.InActiveTeams:
                    GridControlBase = new SPSiteGridChartControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, ReportModule.SPListAnalytics, message.SelectedResources, Connection);
                    break;
                // BasicLevel marks a custom chart. Audit reports, and charts on activities (of logs,
                // users or groups; a SQL chart on users or groups reads the collected ones), always use
                // the audit grid; otherwise the grid follows ReportOn, whose other names for a kind (the
                // chart templates' Site, ContentTypes, SiteColumns ...) open the same grid, and a
                // ReportOn value with no case assigns nothing.
                case ReportItemType.BasicLevel:
                    // Custom grids take the report module stored with the graph instead of a fixed
                    // one, so the grid queries the module the chart was built for.
                    ReportModule reportModele = message.GraphInformation.ReportModule;
                    if (message.GraphInformation.ReportType == ReportType.Audit || message.GraphInformation.ReportOn == SPItemType.ActivityLogs
                        || message.GraphInformation.ReportType != ReportType.SQL && new[] { SPItemType.UserActivity, SPItemType.GroupActivity }.Contains(message.GraphInformation.ReportOn))
                        GridControlBase = new AuditReportGridControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, reportModele, message.SelectedResources, Connection, message.GraphInformation, viewFilterText: message.FilterText, activityName: message.ActivityName);
                    else
                        switch (message.GraphInformation.ReportOn) {
                            case SPItemType.TenantSites:
                            case SPItemType.Site:
                            case SPItemType.Sites:
                                GridControlBase = new SP0365TeanantGridViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, reportModele, message.SelectedResources, Connection, message.GraphInformation, filterText: message.FilterText, activityName: message.ActivityName);
                                break;
                            case SPItemType.SiteClassicSites:
                            case SPItemType.Web:
                                GridControlBase = new SMWebGridChartControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, reportModele, message.SelectedResources, Connection, message.GraphInformation, filterText: message.FilterText, activityName: message.ActivityName);
                                break;
                            case SPItemType.SiteWeb:
                            case SPItemType.SiteCommunication:
                                GridControlBase = new SPListPropertiesGridControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, reportModele, message.SelectedResources, Connection, message.GraphInformation, filterText: message.FilterText, activityName: message.ActivityName);
                                break;
                            case SPItemType.Resource:
                            case SPItemType.List:
                            case SPItemType.Library:
                            case SPItemType.ListItem:
                            case SPItemType.Item:
                            case SPItemType.Document:
                            case SPItemType.Documents:
                                GridControlBase = new SMItemGridChartControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, reportModele, message.SelectedResources, Connection, message.GraphInformation, filterText: message.FilterText, activityName: message.ActivityName);
                                break;
                            case SPItemType.ContentType:
                            case SPItemType.ContentTypes:
                                GridControlBase = new SPContentTypeChartControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, reportModele, message.SelectedResources, Connection, message.GraphInformation, filterText: message.FilterText, activityName: message.ActivityName);
                                break;
                            case SPItemType.Column:
                            case SPItemType.SiteColumn:
                            case SPItemType.SiteColumns:
                                GridControlBase = new SPColumnGridChartControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, reportModele, message.SelectedResources, Connection, message.GraphInformation, filterText: message.FilterText, activityName: message.ActivityName);
                                break;
                            case SPItemType.USER:
                            case SPItemType.User:
                            case SPItemType.UserActivity:
                                GridControlBase = new SMUserGridChartControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, reportModele, message.SelectedResources, Connection, message.GraphInformation, filterText: message.FilterText, activityName: message.ActivityName);
                                break;
                            case SPItemType.Group:
                            case SPItemType.GroupActivity:
                                GridControlBase = new GroupStatisticsGridControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, reportModele, message.SelectedResources, Connection, message.GraphInformation, filterText: message.FilterText, activityName: message.ActivityName);
                                break;
                            case SPItemType.RoleAssignment:
                            case SPItemType.Permission:
                                GridControlBase = new SPRoleAssignmentGridChartControlViewModel(ViewModelId, _viewAllGovernanceConfig, EventAggregator, message.ReportItemType, reportModele, message.SelectedResources, Connection, message.GraphInformation, filterText: message.FilterText, activityName: message.ActivityName);
                                break;
                        }
                    break;
            }
            // Dates are filled from the message before the grid generates its controls; the
            // detail view shows the full grid, which the grids load only in view-all mode.
            FillDateFilters(message);
            if (GridControlBase != null) {
                GridControlBase.IsViewAll = true;
                await GridControlBase.GenerateControlsAsync();
            }
        }
        /// <summary>
        /// Rebuilds a graph and either puts the new screen into the tile with the graph's ID or
        /// appends a new tile. If building fails, the screen is null.
        /// </summary>
        private async Task AddorUpdateChartControlToUI(GraphInformation graphInfo) {
            ChartCoreViewModel chartCore = await GenerateGraphCore(graphInfo);
            // The null check skips empty entries in GraphItems while searching by ID.
            var item = GraphItems.FirstOrDefault(s => s != null && s.ID == graphInfo.Id);
            if (item != null) {
                item.Screen = chartCore;
            } else {
                GraphItems.Add(new GraphItem() { ID = graphInfo.Id, Screen = chartCore, ChartControlType = graphInfo.WidgeType });
            }
        }

        /// <summary>
        /// Builds a chart view model for this dashboard over the current resources and prepares its
        /// graph from the given information. On failure the exception is logged and null is
        /// returned, so callers get a tile with no screen rather than an exception.
        /// </summary>
        public async Task<ChartCoreViewModel> GenerateGraphCore(GraphInformation graphInformation) {
            try {
                IsBusy = true;
                var resources = await Task.Run(() => GetSMResources());
                var chartCoreViewModel = new ChartCoreViewModel(ViewModelId, GovernanceConfig, EventAggregator, resources, Connection, false);
                await chartCoreViewModel.PrepareGraphItemsAndGenerateGraph(null, graphInformation);
                return chartCoreViewModel;
            } catch (Exception ex) {
                GovernanceConfig.Logger.LogException(ex);
                return null;
            } finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the add-graph dialog for a new program-report graph. On Ok the graph's module is
        /// registered if it is new and the graph is saved. A PrgmReports graph is shown on this
        /// dashboard at once; a graph in any other module is published to the parent screen
        /// instead.
        /// </summary>
        public async void AddGraphItem() {
            try {
                IsBusy = true;
                var graphItemDialog = new GraphItemDialogViewModel(EventAggregator, GovernanceConfig, ViewModelId, GetSMResources(), Connection, FillAndGetAuditFilter());
                // A null context makes the dialog start a new graph under PrgmReports.
                graphItemDialog.InitializeItems(ReportModule.PrgmReports, null);
                var result = await _dialogManager.ShowModalPopup(graphItemDialog, this);
                if (result.Result == MetroDialogResult.Ok) {
                    var graphInfo = ModelHelper.ToGraphInformation(graphItemDialog.ChartCoreViewModel.GraphContext);
                    using (IGraphManager chartManager = GovernanceBaseFactory.GetInstance<IGraphManager>()) {
                        // The custom module is registered before the graph is saved, so a saved
                        // graph never points at a module missing from the report list.
                        await AddIfNewCustomModule(graphItemDialog, graphInfo);
                        await chartManager.UpdateGraphAsync(graphInfo);
                    }
                    if (graphInfo.ReportModule == ReportModule.PrgmReports) {
                        await AddorUpdateChartControlToUI(graphInfo);
                    } else {
                        var reportItemMsg = new ReportItemTypeMessage {
                            ReportModule = graphItemDialog.ChartCoreViewModel.GraphContext.ReportModule,
                            ViewModelId = _parentId,
                            ChartCoreViewModel = graphItemDialog.ChartCoreViewModel,
                            GraphInformation = ModelHelper.ToGraphInformation(graphItemDialog.ChartCoreViewModel.GraphContext)
                        };
                        // The message carries _parentId, and this dashboard only adds tiles for
                        // PrgmReports graphs, so a graph in another module appears only where that
                        // module is shown.
                        EventAggregator.PublishOnUIThread(reportItemMsg);
                    }
                }
            } catch (Exception ex) {
                GovernanceConfig.Logger.LogException(ex);
            } finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Only GovCustomRepo graphs need a report item; one is created from the dialog's module
        /// name and description when no report item with the graph's ReportItemId exists, then
        /// announced with a CustomModuleMessage. If the report list comes back null, nothing is
        /// added.
        /// </summary>
        private async Task AddIfNewCustomModule(GraphItemDialogViewModel graphItemDialog, GraphInformation graphInfo) {
            if (graphInfo.ReportModule == ReportModule.GovCustomRepo) {
                using (IGraphManager chartManager = GovernanceBaseFactory.GetInstance<IGraphManager>()) {
                    var reports = await chartManager.GetReportItemsAsync();
                    if (reports != null && !reports.Any(s => s.ID == graphInfo.ReportItemId)) {
                        var reportItem = new SKGovernanceService.Models.ReportItem() {
                            ID = graphInfo.ReportItemId,
                            ReportModule = ReportModule.GovCustomRepo,
                            Title = graphItemDialog.ModuleName,
                            Description = graphItemDialog.ModuleDescription
                        };
                        await chartManager.AddOrUpdateReportItemAsync(reportItem);
                        EventAggregator.PublishOnUIThread(new CustomModuleMessage() { ReportItem = reportItem, ViewModelId = GovernanceConfig.Id });
                    }
                }
            }
        }

        /// <summary>
        /// Handles the edit and delete actions of a chart tile on this dashboard. Delete asks for
        /// confirmation, removes the tile with the graph's ID and deletes the stored graph. Edit
        /// reopens the dialog on the graph, and on Ok updates or removes the tile, saves the graph,
        /// registers any new custom module and publishes the change to the parent screen.
        /// </summary>
        private async Task EditGraphItem(EditViewMessage message) {
            try {
                if (message != null && message.ViewModelId == ViewModelId) {
                    IsBusy = true;
                    if (message.CanDelete) {
                        var result = await _dialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, "Are you sure to delete " + message.ChartCoreViewModel.GraphContext.Name, 80), this);
                        if (result == MetroDialogResult.Ok) {
                            GraphItem itemToRemove = GraphItems.FirstOrDefault(s => s != null && s.ID == message.ChartCoreViewModel.GraphContext.Id);
                            if (itemToRemove != null) {
                                GraphItems.Remove(itemToRemove);
                            }
                            using (IGraphManager chartManager = GovernanceBaseFactory.GetInstance<IGraphManager>()) {
                                await chartManager.DeleteGraphAsync(message.ChartCoreViewModel.GraphContext.Id);
                            }
                        }
                    } else {
                        // The edit dialog starts from the chart's own resources and audit filter,
                        // not from the dashboard's current selection.
                        var graphItemDialog = new GraphItemDialogViewModel(EventAggregator, GovernanceConfig, ViewModelId, message.ChartCoreViewModel.Resources, Connection, message.ChartCoreViewModel.AuditFilter);
                        graphItemDialog.InitializeItems(ReportModule.PrgmReports, message.ChartCoreViewModel.GraphContext);
                        var result = await _dialogManager.ShowModalPopup(graphItemDialog, this);
                        if (result.Result == MetroDialogResult.Ok) {
                            ReportItemTypeMessage reportItemMsg = new ReportItemTypeMessage {
                                ReportModule = message.ChartCoreViewModel.GraphContext.ReportModule,
                                ViewModelId = _parentId,
                                ChartCoreViewModel = graphItemDialog.ChartCoreViewModel,
                                GraphInformation = ModelHelper.ToGraphInformation(graphItemDialog.ChartCoreViewModel.GraphContext)
                            };
                            reportItemMsg.ChartCoreViewModel.GraphContext.Name = graphItemDialog.GraphName;
                            // A graph still in PrgmReports is rebuilt in its tile; a graph moved
                            // to another module loses its tile here, and the published message
                            // lets the screen for that module pick it up.
                            if (reportItemMsg.GraphInformation.ReportModule == ReportModule.PrgmReports) {
                                await AddorUpdateChartControlToUI(reportItemMsg.GraphInformation);
                            } else {
                                var item = GraphItems.FirstOrDefault(s => s.ID == message.ChartCoreViewModel.ViewModelId);
                                GraphItems.Remove(item);
                            }

                            using (IGraphManager chartManager = GovernanceBaseFactory.GetInstance<IGraphManager>()) {
                                await chartManager.UpdateGraphAsync(reportItemMsg.GraphInformation);
                            }

                            await AddIfNewCustomModule(graphItemDialog, reportItemMsg.GraphInformation);
                            EventAggregator.PublishOnUIThread(reportItemMsg);
                        }
                    }
                }
            } catch (Exception ex) {
                GovernanceConfig.Logger.LogException(ex);
            } finally {
                IsBusy = false;
            }
        }

        #endregion

        /// <summary>
        /// Any dragged data marks this as a move with an insert marker; which tile moves is decided
        /// in Drop.
        /// </summary>
        public void DragOver(IDropInfo dropInfo) {
            if (dropInfo.Data != null) {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Finds the tile for the dragged screen and moves it to the drop position. Chart and grid
        /// screens are matched by report item type, so the first tile of that type moves; custom
        /// charts are matched by their view model ID. Errors are logged.
        /// </summary>
        public void Drop(IDropInfo dropInfo) {
            try {
                GraphItem item = null;
                if (dropInfo.Data is ChartControlsBaseScreen chartControl) {
                    item = GraphItems.FirstOrDefault(s => s.ReportItemType == chartControl.SelectedReportItemType);
                } else if (dropInfo.Data is GridControlBase gridControl) {
                    item = GraphItems.FirstOrDefault(s => s.ReportItemType == gridControl.ReportItemType);
                } else if (dropInfo.Data is ChartCoreViewModel chartCore) {
                    item = GraphItems.FirstOrDefault(s => s.ID == chartCore.ViewModelId);
                }
                // InsertIndex is counted against the list before the move, so it is shifted down
                // by one when the card moves forward. For example, with 5 cards, dropping the first
                // after the last gives InsertIndex 5, shifted to 4, so the card goes to the end.
                var insertIndex = dropInfo.InsertIndex;
                var oldIndex = GraphItems.IndexOf(item);
                if (oldIndex >= 0 && oldIndex < insertIndex) insertIndex--;
                GraphItems.Remove(item);
                // An index past the end after removal appends the tile instead of inserting it.
                if (insertIndex > GraphItems.Count) {

                    GraphItems.Add(item);
                } else {
                    GraphItems.Insert(insertIndex, item);

                }
            } catch (Exception ex) {
                GovernanceConfig?.Logger?.LogException(ex);
            }
        }

        /// <summary>
        /// Applies a published graph change: a tile with the graph's ID is removed when the message
        /// asks for deletion and rebuilt otherwise. A graph with no tile here gets one only when it
        /// belongs to PrgmReports.
        /// </summary>
        public async Task PerformReportItemMessageAction(ReportItemTypeMessage message) {
            var graphItem = GraphItems.FirstOrDefault(s => s.ID == message.ChartCoreViewModel.GraphContext.Id);
            if(graphItem != null) {
                if (message.CanDelete)
                    GraphItems.Remove(graphItem);
                else
                    graphItem.Screen = await GenerateGraphCore(message.GraphInformation);
            }else if(message.ChartCoreViewModel.GraphContext.ReportModule == ReportModule.PrgmReports) {
                GraphItems.Add(new GraphItem { 
                    Screen = await GenerateGraphCore(message.GraphInformation),
                    ChartControlType = message.GraphInformation.WidgeType,
                    ID = message.GraphInformation.Id
                });
            }
        }

        #region EventHandlers

        /// <summary>
        /// Opens the detail view for a view-all request from this dashboard. Global filters are
        /// hidden first. Only Bar, Flower and Detail requests build a grid, but the detail view is
        /// shown for any chart type.
        /// </summary>
        public async void Handle(ViewAllMessage message) {
            try {
                IsBusy = true;
                if (message != null && message.ViewModel == ViewModelId) {
                    GlobalFiltersVisibility = Visibility.Collapsed;
                    switch (message.ChartControlType) {
                        case ChartControlType.Bar:
                        case ChartControlType.Flower:
                        case ChartControlType.Detail:
                            await PrepareGridControlBase(message);
                            break;
                    }

                    DetailedViewVisibility = Visibility.Visible;
                }
            } catch (Exception ex) {
                GovernanceConfig.Logger.LogException(ex);
            } finally {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Shows the maximized chart modally for this dashboard. After it closes, whichever chart
        /// screen it held is set back to editable, and the tile collection raises a refresh so the
        /// tiles draw again.
        /// </summary>
        public async void Handle(MaximizeViewMessage message) {
            if (message != null && message.ViewModelId == ViewModelId) {
                try {
                    await _dialogManager.ShowModalPopup(message.MaximizeGraphViewModel, this);
                    if (message.MaximizeGraphViewModel.ChartControlsBaseScreen != null)
                        message.MaximizeGraphViewModel.ChartControlsBaseScreen.IsReadOnlyView = false;
                    else if (message.MaximizeGraphViewModel.ChartCoreViewModel != null)
                        message.MaximizeGraphViewModel.ChartCoreViewModel.IsReadOnlyView = false;
                    GraphItems.Refresh();
                } catch (Exception ex) {
                    GovernanceConfig.Logger.LogException(ex);
                }
            }
        }

        public async void Handle(ReportItemTypeMessage message) {
            // Only messages whose chart uses this dashboard's configuration are applied; the
            // GraphItems check covers a message arriving while no tile list exists.
            if (message.ChartCoreViewModel.GovernanceConfig.Id == GovernanceConfig.Id && GraphItems != null) {
                await PerformReportItemMessageAction(message);
            }
        }

        /// <summary>
        /// Wraps EditGraphItem so an exception escaping it is logged, and the busy flag is cleared
        /// even when EditGraphItem returns early.
        /// </summary>
        public async void Handle(EditViewMessage message) {
            try {
                await EditGraphItem(message);
            } catch (Exception ex) {
                GovernanceConfig.Logger.LogException(ex);
            } finally {
                IsBusy = false;
            }
        }



        #endregion
    }
}
