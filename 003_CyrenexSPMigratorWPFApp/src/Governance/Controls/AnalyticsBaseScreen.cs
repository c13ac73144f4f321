/*
 * Builds and manages the widget list of one analytics report page for a single ReportModule.
 * Built-in report item types are mapped to a chart kind and turned into chart view models, then
 * custom graphs stored through IGraphManager are loaded and appended. The resulting GraphItems
 * collection backs the view, which the user can reorder by drag and drop through IDropTarget.
 * Incoming report item messages add, rebuild or remove custom widgets in place. IsBusy and
 * HasItems report loading state to the view, and SelectedReportItem must be set first when the
 * module is Support.
 */
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.DashBoard;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Graphs;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.ChartCore;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages;
using Cyrenex.SPMigrator.WPF.App.Governance.Reports;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Screen base for analytics pages; it is subscribed to the event aggregator as soon as it is
    /// constructed.
    /// </summary>
    public class AnalyticsBaseScreen : Screen, IDropTarget
    {
        /// <summary>
        /// Used both to resolve the graph manager and as a constructor argument for every child
        /// chart view model.
        /// </summary>
        protected IGovernanceBaseFactory GovernanceBaseFactory;


        /// <summary>
        /// Generated once per screen and given to every built-in GraphItem, so built-in widgets
        /// cannot be told apart by ID.
        /// </summary>
        public Guid ViewModelId { get; set; }
        /// <summary>
        /// Passed to every child view model and used as the target ID of the published close
        /// message.
        /// </summary>
        public Guid ParentViewModelId { get; set; }
        /// <summary>
        /// Read from the factory once in the constructor; supplies GetInstance for providers and
        /// the Logger used by every catch block.
        /// </summary>
        protected GovernanceConfigPackage GovernanceConfig { get; set; }
        public IEventAggregator EventAggregator { get; set; }
        /// <summary>
        /// This and the other provider properties below stay null until InitialiseProviders sets
        /// the one for its module.
        /// </summary>
        public IUserAnalytics UserAnalytics { get; set; }
        public ISharingAnalytics SharingAnalytics { get; set; }
        public ISecurityAnalytics SecurityAnalytics { get; set; }
        public ISiteAnalytics SiteAnalytics { get; set; }
        public IListAnalytics ListAnalytics { get; set; }
        public IDocumentsAnalytics DocumentAnalytics { get; set; }
        public IStatistics Statistics { get; set; }
        /// <summary>
        /// Passed unchanged to every chart view model this screen creates.
        /// </summary>
        public List<SMResource> SMResources { get; set; }
        private bool isBusy;
        /// <summary>
        /// Set by both PrepareDBGraphItems and GenerateGraphCore, so the last one to finish decides
        /// the value.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); }
        }
        private BindableCollection<GraphItem> graphItems;
        /// <summary>
        /// Replaced with a new collection at the start of PrepareGraphItems; the setter notifies so
        /// the view rebinds to the new instance.
        /// </summary>
        public BindableCollection<GraphItem> GraphItems
        {
            get { return graphItems; }
            set { graphItems = value; NotifyOfPropertyChange(() => GraphItems); }
        }
        /// <summary>
        /// Selects which built-in report types are listed, which stored graphs are loaded and which
        /// messages are accepted.
        /// </summary>
        public ReportModule ReportModule { get; set; }
        public Connection Connection { get; set; }

        public List<ReportItemType> ReportItemTypes;
        /// <summary>
        /// Starts true and is recomputed only once PrepareGraphItems has finished loading stored
        /// graphs.
        /// </summary>
        public bool HasItems
        {
            get { return hasItems; }
            set { hasItems = value; NotifyOfPropertyChange(() => HasItems); }
        }
        public ObservableCollection<MultiSelectComboBoxItem> SelectedResourceNames
        {
            get { return selectedResourceNames; }
            set { selectedResourceNames = value; NotifyOfPropertyChange(() => SelectedResourceNames); }
        }
        private ObservableCollection<MultiSelectComboBoxItem> selectedResourceNames;
        private bool hasItems = true;
        /// <summary>
        /// Optional and may be null; handed to every chart view model built by
        /// GenerateChartControl.
        /// </summary>
        private AuditFilter _auditFilter;
        private Visibility editOptionVisibility;
        /// <summary>
        /// Collapsed from the constructor onward.
        /// </summary>
        public Visibility EditOptionVisibility
        {
            get { return editOptionVisibility; }
            set { editOptionVisibility = value; NotifyOfPropertyChange(() => EditOptionVisibility); }
        }
        /// <summary>
        /// For the Support module its ID further filters stored graphs and incoming messages, so it
        /// must be assigned before those run.
        /// </summary>
        public Models.ReportItem SelectedReportItem { get; set; }

        /// <summary>
        /// Subscribing here means handlers implemented on this screen receive published messages
        /// from construction on; the audit filter defaults to null.
        /// </summary>
        public AnalyticsBaseScreen(Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, List<SMResource> sMResources, ReportModule reportModule, Connection connection, AuditFilter auditFilter = null)
        {
            ParentViewModelId = parentId;
            ViewModelId = Guid.NewGuid();
            GovernanceBaseFactory = governanceBaseFactory;
            GovernanceConfig = governanceBaseFactory.GovernanceConfigPackage;
            EventAggregator = eventAggregator;
            EventAggregator.Subscribe(this);
            SMResources = sMResources;
            ReportModule = reportModule;
            Connection = connection;
            _auditFilter = auditFilter;
            EditOptionVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Chooses the chart kind for the report type and builds its view model; the item always
        /// carries this screen's ViewModelId, so Drop matches built-in widgets by ReportItemType
        /// instead.
        /// </summary>
        public GraphItem GenerateGraph(ReportItemType reportItemType)
        {
            var chartType = GetChartType(reportItemType);
            var screen = GenerateChartControl(chartType, reportItemType,ReportModule);
            return new GraphItem
            {
                ChartControlType = chartType,
                Screen = screen,
                ID = ViewModelId,
                ReportItemType = reportItemType
            };
        }
        /// <summary>
        /// Builds the chart view model for a chart kind; a kind with no case yields null, which
        /// GenerateGraph still wraps as a GraphItem with a null Screen.
        /// </summary>
        public Screen GenerateChartControl(ChartControlType chartControlType, ReportItemType reportItemType, ReportModule reportModule, AuditFilter auditFilter = null)
        {
            switch (chartControlType)
            {
                case ChartControlType.PieChart:
                    return new DoughnutChartControlViewModel(ParentViewModelId, GovernanceBaseFactory, EventAggregator, SMResources, reportModule,reportItemType, Connection, _auditFilter);
                case ChartControlType.Line:
                    return new LineSeriesControlViewModel(ParentViewModelId, GovernanceBaseFactory, EventAggregator, SMResources, reportModule,reportItemType, Connection, _auditFilter);
                case ChartControlType.Bar:
                    return new SeriesBarChartControlViewModel(ParentViewModelId, GovernanceBaseFactory, EventAggregator, SMResources,reportModule, reportItemType,Connection, _auditFilter);
                case ChartControlType.Grid1:
                    // Grid1, Grid2, Grid3 and Grid4 all build the same grid view model and differ
                    // only in the number and boolean passed here.
                    return new GridChartControlViewModel(ParentViewModelId, GovernanceBaseFactory, EventAggregator, SMResources, reportModule, reportItemType, Connection, 440, false, _auditFilter);
                case ChartControlType.Grid2:
                    return new GridChartControlViewModel(ParentViewModelId, GovernanceBaseFactory, EventAggregator, SMResources,reportModule, reportItemType,Connection, 900, false, _auditFilter);
                case ChartControlType.Grid3:
                    // Grid3 is the only case that uses the auditFilter argument, falling back to
                    // the stored filter when the argument is null.
                    return new GridChartControlViewModel(ParentViewModelId, GovernanceBaseFactory, EventAggregator, SMResources,reportModule, reportItemType, Connection,1000, false, auditFilter?? _auditFilter);
                case ChartControlType.Wizard:
                    return new WizardChartControlViewModel(ParentViewModelId, GovernanceBaseFactory, EventAggregator, SMResources,
                        reportModule, reportItemType, _auditFilter);
                case ChartControlType.StackedBar:
                    return new StackedBarChartViewModel(ParentViewModelId, GovernanceBaseFactory, EventAggregator, SMResources,
                        reportModule, reportItemType,Connection, _auditFilter);
                case ChartControlType.Grid4:
                    // Same number as Grid1 but with the boolean set to true.
                    return new GridChartControlViewModel(ParentViewModelId, GovernanceBaseFactory, EventAggregator, SMResources, reportModule, reportItemType, Connection, 440, true, _auditFilter);
            }
            return null;
        }
        /// <summary>
        /// Maps a report type to a chart kind; for example SettingChanges gives Wizard and
        /// StaleSites gives Grid1, while any type not listed falls to Grid4.
        /// </summary>
        public ChartControlType GetChartType(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.FileExtensionAnalysis:
                case ReportItemType.SiteGrowthTrend:
                case ReportItemType.SiteGrowthTrendStorage:
                case ReportItemType.SharingTrend:
                case ReportItemType.ActivityTrendThisWeek:
                case ReportItemType.UserActivityThisWeek:
                case ReportItemType.UserHealth:
                case ReportItemType.DocumentsSharingLinksOverview:
                    return ChartControlType.Line;
                case ReportItemType.SettingChanges:
                case ReportItemType.FileVersionChanges:
                    return ChartControlType.Wizard;
                case ReportItemType.StaleSites:
                case ReportItemType.LargestSitesBySize:
                    return ChartControlType.Grid1;
                // Grid2 is returned by this group and again by a second group further down.
                case ReportItemType.LargestFilesBySize:
                case ReportItemType.OldestSites:
                    return ChartControlType.Grid2;
                case ReportItemType.InactiveUsersForAWeek:
                case ReportItemType.UsersByFrequency:
                case ReportItemType.InactiveFor7To30Days:
                case ReportItemType.InactiveFor30Days:
                case ReportItemType.UserWithUnusualActivity:
                case ReportItemType.ActiveSharingLinkList:
                case ReportItemType.ActiveSharingLinkByUsers:
                case ReportItemType.ListActivity:
                case ReportItemType.UserPermission:
                case ReportItemType.AverageTimeofaSite:
                case ReportItemType.PeopleCountToTimeandResourceCountband:
                case ReportItemType.TotalSite:
                case ReportItemType.SiteAccessList:
                case ReportItemType.GuestSite:
                case ReportItemType.SharedSites:
                case ReportItemType.SiteByDate:
                case ReportItemType.UsersInactiveForMoreThan90Days:
                case ReportItemType.SharedSiteUsers:
                    return ChartControlType.Bar;
                case ReportItemType.UniqueDocumentTypeActivity:
                case ReportItemType.DocumentActive:
                case ReportItemType.DocumentActiveStatus:
                case ReportItemType.UserInRole:
                    return ChartControlType.PieChart;
                case ReportItemType.CurrentSharingLinksByType:
                case ReportItemType.ActiveSharingLinkList2:
                case ReportItemType.ListList:
                case ReportItemType.ActiveUsers:
                case ReportItemType.SharedWithAnyone:
                case ReportItemType.SharedDocumentsVisitedInLast7Days:
                    return ChartControlType.Grid2;
                case ReportItemType.ExternalUsers:
                case ReportItemType.DocumentIssuesForAWeek:
                case ReportItemType.DocumentIssuesForAMonth:
                case ReportItemType.UniquePermissions:
                case ReportItemType.EmployeeViewList:
                case ReportItemType.DocumentSecurityIssues:
                case ReportItemType.ActiveDocuments:
                case ReportItemType.MostViewedDocuments:  
                case ReportItemType.TopEditedAttachment:
                case ReportItemType.ShrdWithAnyoneOrrganisation:
                case ReportItemType.ActiveDocumentsList:
                case ReportItemType.AuditTrail:
                case ReportItemType.UserPermissionExport:
                case ReportItemType.UniquePermissionForUserAndGroups:
                    return ChartControlType.Grid3;

                case ReportItemType.UserProfile:
                case ReportItemType.UsersWithHighestAudits:
                case ReportItemType.UserWithMostAuditTypes:
                case ReportItemType.BroadPermissions:
                    return ChartControlType.Grid4;
            
                case ReportItemType.DocumentOwnershipBreakdown:
                case ReportItemType.AverageActionsAUser:
                case ReportItemType.AverageActionsAUser2:
                case ReportItemType.UserStatisticsFromAllSites:
                case ReportItemType.AverageActionsTimeofaDay:
                    return ChartControlType.StackedBar;
            }
            // Default for unlisted report types, the same result as the explicit Grid4 group
            // above.
            return ChartControlType.Grid4;
        }
        /// <summary>
        /// Resolves only the provider for the given module, and two for Dashboard; any other module
        /// sets nothing, and providers set by earlier calls are not cleared.
        /// </summary>
        public void InitialiseProviders(ReportModule reportModule)
        {
            switch (reportModule)
            {
                case ReportModule.Sharing:
                    SharingAnalytics = GovernanceConfig.GetInstance<ISharingAnalytics>();
                    break;
                case ReportModule.Users:
                    UserAnalytics = GovernanceConfig.GetInstance<IUserAnalytics>();
                    break;
               case ReportModule.Security:
                    SecurityAnalytics = GovernanceConfig.GetInstance<ISecurityAnalytics>();
                    break;
                case ReportModule.Site:
                    SiteAnalytics = GovernanceConfig.GetInstance<ISiteAnalytics>();
                    break;
                case ReportModule.List:
                    ListAnalytics = GovernanceConfig.GetInstance<IListAnalytics>();
                    break;
                case ReportModule.Document:
                    DocumentAnalytics = GovernanceConfig.GetInstance<IDocumentsAnalytics>();
                    break;
                case ReportModule.Dashboard:
                    Statistics = GovernanceConfig.GetInstance<IStatistics>();
                    UserAnalytics = GovernanceConfig.GetInstance<IUserAnalytics>();
                    break;
            }
        }
        /// <summary>
        /// Being async void, callers cannot await it; built-in widgets are added first and stored
        /// graphs after them, and isCustom true skips the built-in list entirely.
        /// </summary>
        public async void PrepareGraphItems(bool isMultiSelection, ResourseFilterType selectedResourseFilterType, bool isCustom = false)
        {
            // A new collection discards every widget from any earlier call.
            GraphItems = new BindableCollection<GraphItem>();
            if (!isCustom)
            {
                var reportItemTypes = ModelHelper.GetReportItemTypes(isMultiSelection, selectedResourseFilterType, ReportModule);
                foreach (var reportItem in reportItemTypes)
                {
                    var graph = GenerateGraph(reportItem);
                    if (graph != null) GraphItems.Add(graph);
                }
            }
            await PrepareDBGraphItems();
            // If GraphItems were null the lifted comparison gives false, so HasItems becomes
            // false.
            HasItems = GraphItems?.Count > 0;
        }
        /// <summary>
        /// Loads the stored graphs for this module one by one and appends each successfully built
        /// widget after the built-in ones.
        /// </summary>
        async Task PrepareDBGraphItems()
        {
            try
            {
                IsBusy = true;
                // The graph manager is disposed once all stored graphs have been loaded and built.
                using (var chartManager = GovernanceBaseFactory.GetInstance<IGraphManager>())
                {
                    var graphs = await chartManager.GetGraphsAsync();
                    // Outside Support only the module must match; for Support the graph's
                    // ReportItemId must also equal the selected report item's ID.
                    var filterdGraphs = ReportModule != ReportModule.Support ? graphs?.Where(s => s.ReportModule == ReportModule) : graphs.Where(s => s.ReportModule == ReportModule && s.ReportItemId == SelectedReportItem.ID);
                    foreach (var item in filterdGraphs)
                    {
                        // Each graph is built and awaited in turn, so widgets are added in the
                        // order the manager returned them.
                        var graphItem = await GenerateGraphCore(item);
                        if (graphItem != null && GraphItems!=null)
                        {
                            // Stored widgets take their chart view model's ViewModelId as ID,
                            // which Drop uses to find them.
                            GraphItems.Add(new GraphItem { Screen = graphItem, ID = graphItem.ViewModelId});
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Widgets added before a failure stay in the collection; the rest are skipped.
                GovernanceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Creates a chart core view model and awaits its data load and graph build; any failure is
        /// logged and null is returned instead of throwing.
        /// </summary>
        public async Task<ChartCoreViewModel> GenerateGraphCore(GraphInformation graphInformation)
        {
            try
            {
                IsBusy = true;
                // The final false and the null first argument below are passed as fixed values for
                // every stored graph.
                var chartCoreViewModel = new ChartCoreViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SMResources, Connection, false);
                await chartCoreViewModel.PrepareGraphItemsAndGenerateGraph(null, graphInformation);
                return chartCoreViewModel;
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
                return null;
            }
            finally
            {
                // Runs on every call, so when called from the PrepareDBGraphItems loop it clears
                // IsBusy before that loop has finished.
                IsBusy = false;
            }
        }
        /// <summary>
        /// X axis gets only its name; the Y axis also gets an aggregate parsed from the YAggregate
        /// description text into StringAggregate.
        /// </summary>
        public Tuple<AxisInformation, AxisInformation> GetAxisInformation(GraphInformation customChartInformation)
        {
            return new Tuple<AxisInformation, AxisInformation>(new AxisInformation() { Name = customChartInformation.XName},
                new AxisInformation() { Name = customChartInformation.YName , StringAggregate = customChartInformation.YAggregate.GetEnumFromDescription<StringAggregate>()});
        }
        /// <summary>
        /// Publishes on the UI thread with the parent's ID so the screen that owns this one can
        /// react to the wheel event.
        /// </summary>
        public void PreviewMouseWheel()
        {
            EventAggregator.PublishOnUIThread(new CloseEllipseButtonMessage { ViewModelId = ParentViewModelId });
        }
        /// <summary>
        /// Only non-null drag data shows the insert marker and a Move effect; otherwise the drop
        /// info is left unchanged.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data != null)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }
        /// <summary>
        /// Locates the dragged widget in GraphItems and moves it to the drop position, logging
        /// instead of throwing on failure.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                GraphItem selectedItem = null;

                if (dropInfo.Data is ChartControlsBaseScreen chartControl)
                {
                    // Chart and grid controls are matched by report type, so when two widgets
                    // share a type the first one in the list is moved.
                    selectedItem = GraphItems.FirstOrDefault(s => s?.ReportItemType == chartControl.SelectedReportItemType);
                }
                else if (dropInfo.Data is GridControlBase gridControl)
                {
                    selectedItem = GraphItems.FirstOrDefault(s => s?.ReportItemType == gridControl.ReportItemType);
                }
                else if (dropInfo.Data is ChartCoreViewModel chartCoreView)
                {
                    // Stored graph widgets are matched by their own view model ID.
                    selectedItem = GraphItems.FirstOrDefault(s => s?.ID == chartCoreView.ViewModelId);
                }
                // Remove runs before the index check because InsertIndex is counted against the
                // list as it was before the move, so it is shifted down by one when the widget
                // moves forward. Example: with 5 widgets, dropping the first one after the last
                // gives InsertIndex 5, shifted to 4; after removal Count is 4, so the widget
                // ends up last.
                var insertIndex = dropInfo.InsertIndex;
                // IndexOf gives -1 when no widget matched, so the index is not adjusted.
                var oldIndex = GraphItems.IndexOf(selectedItem);
                if (oldIndex >= 0 && oldIndex < insertIndex) insertIndex--;
                GraphItems.Remove(selectedItem);
                // An index past the end, after removal, appends the widget instead of inserting
                // it.
                if (insertIndex > GraphItems.Count) {
                    GraphItems.Add(selectedItem);
                } else {
                    GraphItems.Insert(insertIndex, selectedItem);
                }
            }
            catch (Exception ex)
            {
                // Null-conditional access so a missing config or logger does not raise a second
                // exception in the handler.
                GovernanceConfig?.Logger?.LogException(ex);
            }
        }
        /// <summary>
        /// Only saves the custom graph through the graph manager; nothing is added to GraphItems
        /// here, and as async void its completion cannot be awaited.
        /// </summary>
        public async void AddChartControl(GraphInformation customGraphInformation)
        {
            try
            {
                using (var chartManager = GovernanceBaseFactory.GetInstance<IGraphManager>())
                {
                    await chartManager.CreateGraphAsync(customGraphInformation);
                }
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
        }
        /// <summary>
        /// Applies a report item message: an existing widget matched by its graph context ID is
        /// removed or rebuilt, and an unknown one is added if it belongs to this module.
        /// </summary>
        public async Task PerformReportItemMessageAction(ReportItemTypeMessage message)
        {
            var graphItem = GraphItems.FirstOrDefault(s => s.ID == message.ChartCoreViewModel.GraphContext.Id);
            if (graphItem != null)
            {
                // A delete request, or a graph whose module no longer matches this screen, removes
                // the widget from this page.
                if (message.CanDelete || message.ChartCoreViewModel.GraphContext.ReportModule != ReportModule)
                {
                    GraphItems.Remove(graphItem);
                }
                else
                {
                    // Only the Screen is replaced; the GraphItem keeps its place and ID in the
                    // list.
                    graphItem.Screen = await GenerateGraphCore(message.GraphInformation);
                }
            }
            else
            {
                if (message.GraphInformation?.ReportModule == ReportModule)
                {
                    // On Support pages a graph for a different report item is ignored.
                    if (message.GraphInformation.ReportModule == ReportModule.Support && message.GraphInformation.ReportItemId != SelectedReportItem.ID) return;
                    // The new widget takes its ID from the graph information and its chart kind
                    // from WidgeType, and is appended at the end.
                    GraphItems.Add(new GraphItem() { Screen = await GenerateGraphCore(message.GraphInformation), ChartControlType = message.GraphInformation.WidgeType, ID = message.GraphInformation.Id });
                }
            }
        }
    }
}
