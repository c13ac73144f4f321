/*
 * Loads SharePoint Online site reports for a governance dashboard widget and its full-page grid.
 * The ReportItemType picks the query, columns, title, sorting and grouping. In chart mode
 * GenerateChartControl starts one of three loaders on a pool thread with a short fixed column set.
 * In view-all mode GenerateControlsAsync sets the grid's column order and names, then awaits the
 * matching loader with the row cap lifted. Each loader fills the AuditFilter dates, queries
 * IStatistics or ISiteAnalytics, wraps the rows in a collection view bound to Items and, in most
 * cases, stores them in _spO365TenantSites for later search, search closing and Excel export.
 * Loader failures are logged, not rethrown, and each loader clears IsBusy in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.DashBoard;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Grid view model for tenant site reports; IsViewAll decides between the compact chart widget
    /// and the full grid with search.
    /// </summary>
    public class SP0365TeanantGridViewModel : GridControlBase
    {
        /// <summary>
        /// Rows of the last loaded report, kept apart from the view in Items so a search can be
        /// closed and an export can run without querying again; each loader that sets it replaces
        /// it wholesale.
        /// </summary>
        private List<SPO365TenantSite> _spO365TenantSites;

        /// <summary>
        /// Widget or grid constructor; isViewAll defaults to false, which gives the compact chart
        /// layout.
        /// </summary>
        public SP0365TeanantGridViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewAll = false) : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;

        }

        /// <summary>
        /// Constructor for a custom widget or drill-down. It stores the GraphContext whose Name
        /// becomes the title, plus the filter and activity text that PrepareViewFilters later turns
        /// into a view filter. It always opens in view-all mode.
        /// </summary>
        public SP0365TeanantGridViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, GraphContext graphContext, string filterText, string activityName) : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            GraphContext = graphContext;
            ViewFilterText = filterText;
            ActivityText = activityName;
            IsViewAll = true;
        }

        /// <summary>
        /// Overload without a parent id or event aggregator; IsViewAll keeps its default value.
        /// </summary>
        public SP0365TeanantGridViewModel(GovernanceConfigPackage goverananceConfig, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection) : base(goverananceConfig, reportItemType, reportsModule, smResources, connection)
        {
        }

        /// <summary>
        /// Chart-mode entry: the title is set on the calling thread, then the loader runs on a pool
        /// thread; report types not listed here do nothing.
        /// </summary>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.SitesWithLastModified:
                    Title = "Sites with last activity 7 days ago";
                    Task.Run(PrepareSitesWithLastModified);
                    break;
                case ReportItemType.TopSitesBySize:
                    Title = "Top site collections by size";
                    Task.Run(FetchSiteCollectionsBySize);
                    break;
                case ReportItemType.CustomWidgetChart:
                    // Reads GraphContext.Name, which of the constructors here only the second one
                    // assigns.
                    Title = GraphContext.Name;
                    Task.Run(CustomWidgetReport);
                    break;
            }
        }

        /// <summary>
        /// Loads sites by size through IStatistics. In chart mode only three columns are shown and
        /// the cache is not touched, so search and export keep the rows they already had.
        /// </summary>
        private async void FetchSiteCollectionsBySize()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                // The date picker is hidden for this report in both modes.
                DateFilterVisibility = Visibility.Collapsed;
                if (IsViewAll)
                {
                    // A limit of 0 lifts the row cap, the same meaning
                    // PrepareSitesWithLastModified gives 0 when it decides whether to trim.
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                }
                else
                {
                    SelectedColumnNames = new List<string>()
                    {
                        "Site Name",
                        "Storage Used",
                        "Template"
                    };
                }
               
                IStatistics statistics = GoverananceConfig.GetInstance<IStatistics>();
                List<SPO365TenantSite> sites = await statistics.GetTopSitesbySize(SMResources, AuditFilter);
                HasItems = sites.Count > 0;
                Items = CollectionViewSource.GetDefaultView(sites);
                // Only view-all refreshes the cache, matching SearchData, which acts only in
                // view-all.
                if (IsViewAll) _spO365TenantSites = sites;
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads sites by most recent activity. It fetches every matching site, sorts newest first
        /// and only then trims to the configured limit, so the rows kept are the most recent ones
        /// rather than whichever the service returned first.
        /// </summary>
        public async void PrepareSitesWithLastModified()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                }
                else
                    SelectedColumnNames = new List<string>()
                    {
                        "Site Name",
                        "Last Activity",
                        "Template"
                    };

                AppendDateFilter("Sites with last activity");
                // The caller's limit is saved, the query is sent uncapped, and the limit is then
                // restored so AuditFilter keeps its value for later calls. Example: with limit 5
                // and 12 matching sites, HasItems is true and the 5 newest rows are shown.
                int limit = AuditFilter.Limit;
                AuditFilter.Limit = 0;
                IEnumerable<SPO365TenantSite> popularUsers = await SiteAnalytics.GetRecentActiveSites(SMResources, AuditFilter);
                AuditFilter.Limit = limit;
                popularUsers = popularUsers.OrderByDescending(s => s.LastActivityOn);
                // Any() runs before Take, so it reflects all matching sites, not only the trimmed
                // ones.
                HasItems = popularUsers.Any();
                // A limit of 0, as forced in view-all, keeps every row.
                if (limit != 0) popularUsers = popularUsers.Take(limit);
                Items = CollectionViewSource.GetDefaultView(popularUsers);
                if (IsViewAll)
                {
                    // ToList turns the deferred sort into the concrete list used by search and
                    // export.
                    _spO365TenantSites = popularUsers.ToList();
                    // The sort description is added through the application dispatcher because
                    // this method is started with Task.Run, off the UI thread.
                    await Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                        Items.SortDescriptions.Add(new SortDescription("LastActivityOn", ListSortDirection.Descending))));
                }
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// View-all entry. For each report type it sets the title, the column order (header name to
        /// index) and the bindable column list, and hides the date picker for some reports. It then
        /// awaits the loader.
        /// </summary>
        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.SitesWithLastModified:
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader() { Name = "Site Name", ColumnIndex = 0 },
                        new DataGridHeader() { Name = "Site Url", ColumnIndex = 1 },
                        new DataGridHeader() { Name = "Last Activity", ColumnIndex = 2 }
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetSitesWithLastModifiedColumns());
                    Title = "Sites with last activity";
                    // Only this case applies a pending filter before loading; the other loaders
                    // call PrepareViewFilters themselves.
                    if (!string.IsNullOrEmpty(ViewFilterText))
                        PrepareViewFilters();
                    await Task.Run(PrepareSitesWithLastModified);
                    break;
                case ReportItemType.TopSitesBySize:
                    Title = "Top site collections by size";
                    await Task.Run(FetchSiteCollectionsBySize);
                    break;
                case ReportItemType.TopSitesHighestLibraryList:
                    Title = "Top sites with highest list and libraries";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader() { Name = "Site Name", ColumnIndex = 0 },
                        new DataGridHeader() { Name = "Site Url", ColumnIndex = 1 },
                        new DataGridHeader() { Name = "Total Lists", ColumnIndex = 2 },
                        new DataGridHeader() { Name = "Total Libraries", ColumnIndex = 3 }
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetSiteStatistics());
                    // The library/list, size and sharing reports share one statistics query;
                    // FetchSiteStatistics picks the ordering or grouping from ReportItemType.
                    await FetchSiteStatistics();
                    break;
                case ReportItemType.TopSites:
                    Title = "Templates & sites";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader() { Name = "Site Name", ColumnIndex = 0 },
                        new DataGridHeader() { Name = "Site Url", ColumnIndex = 1 },
                        new DataGridHeader() { Name = "Template", ColumnIndex = 2 }
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetSitesWithActivitiesColumns());
                    await FetchTemplatesAndSitesCount();
                    break;
                case ReportItemType.Top5SitesBySize:
                    Title = "Top sites by size";
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader() { Name = "Site Name", ColumnIndex = 0 },
                        new DataGridHeader() { Name = "Site Url", ColumnIndex = 1 },
                        new DataGridHeader() { Name = "Storage Used", ColumnIndex = 2 },
                        new DataGridHeader() { Name = "Storage", ColumnIndex = 3 }
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetSitesWithSizeColumns());
                    DateFilterVisibility = Visibility.Collapsed;
                    await FetchSiteStatistics();
                    break;
                case ReportItemType.SitesWithExternalSharing:
                    Title = "External sharing settings & sites count";
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader() { Name = "Site Name", ColumnIndex = 0 },
                        new DataGridHeader() { Name = "Content Shared with", ColumnIndex = 1 },
                        new DataGridHeader() { Name = "External Sharing", ColumnIndex = 2 }
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetExternalSharingAndSitesCountColumns());
                    DateFilterVisibility = Visibility.Collapsed;
                    await FetchSiteStatistics();
                    break;
                case ReportItemType.TopSitesHighestVisitViews:
                    Title = "Top sites with highest visits and unique viewers";
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader() { Name = "Site Name", ColumnIndex = 0 },
                        new DataGridHeader() { Name = "Site Url", ColumnIndex = 1 },
                        new DataGridHeader() { Name = "Visits", ColumnIndex = 2 },
                        new DataGridHeader() { Name = "Viewers", ColumnIndex = 3 }
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetTopSitesHighestVisitsUniqueViewersColumns(false));
                    await FetchSitesWithVisitsAndUniqueViewers();
                    break;
                case ReportItemType.Top5SitesUsageExternalOrphan:
                    Title = "Top sites with highest external & orphan users";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader() { Name = "Site Name", ColumnIndex = 0 },
                        new DataGridHeader() { Name = "Site Url", ColumnIndex = 1 },
                        new DataGridHeader() { Name = "External Users", ColumnIndex = 2 },
                        new DataGridHeader() { Name = "Orphan Users", ColumnIndex = 3 }
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetTopSitesHighestVisitsUniqueViewersColumns(true));
                    await FetchTopExternalOrphanUsers();
                    break;
                // BasicLevel shares the custom widget path, so it also reads GraphContext.Name for
                // its title.
                case ReportItemType.BasicLevel:
                case ReportItemType.CustomWidgetChart:
                    Title = GraphContext.Name;
                    await CustomWidgetReport();
                    break;
            }
        }


        /// <summary>
        /// Export path that adopts the caller's AuditFilter and refetches detailed rows for the
        /// current report type into the cache, then calls ExportReport with the title.
        /// </summary>
        public override async Task StartExportingGraphData(AuditFilter auditFilter, string title = null)
        {
            try
            {
                GoverananceConfig.Logger.LogInfoMessage("[StartExportingGraphData]:Started");
                IsBusy = true;
                AuditFilter = auditFilter;
                // A separate ISiteAnalytics instance is resolved and disposed by the using block,
                // leaving the SiteAnalytics property untouched.
                using (ISiteAnalytics siteAnalytics = GoverananceConfig.GetInstance<ISiteAnalytics>())
                {
                    switch (ReportItemType)
                    {
                        case ReportItemType.TopSitesHighestVisitViews:
                            _spO365TenantSites = await siteAnalytics.GetTopSitesWithVisitsAndUniqueViewsDetails(Connection, SMResources, AuditFilter);
                            break;
                        case ReportItemType.Top5SitesUsageExternalOrphan:
                            _spO365TenantSites = await siteAnalytics.GetTopSitesWithExternalAndOrphanUsersDetails(SMResources, AuditFilter);
                            break;
                        // Every other report type exports the general site statistics.
                        default:
                            var sites = await siteAnalytics.GetSiteStatistics(SMResources, AuditFilter);
                            // The statistics rows are cast to SPO365TenantSite so they fit the
                            // shared cache type.
                            _spO365TenantSites = sites.Cast<SPO365TenantSite>().ToList();
                            break;
                    }
                }

                await ExportReport(title);
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads every site with its external and orphan user counts, with the row cap lifted and
        /// any pending view filter applied first.
        /// </summary>
        private async Task FetchTopExternalOrphanUsers()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                AuditFilter.Limit = 0;
                SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                PrepareViewFilters();
                List<SPO365TenantSite> sites = await SiteAnalytics.GetTopSitesWithExternalAndOrphanUsersDetails(SMResources, AuditFilter);
                HasItems = sites.Count > 0;
                // The list is ordered by the sum of both counts and cached in that order. For
                // example, 3 external + 4 orphan = 7 ranks above 6 + 0 = 6.
                sites = sites.OrderByDescending(s => s.ExternalUsers + s.OrphanUsers).ToList();
                Items = CollectionViewSource.GetDefaultView(sites);
                // The view's sort descriptions then decide what the grid shows: external users
                // descending, with ties broken by orphan users. So the 6/0 site is displayed above
                // the 3/4 site, while the cache keeps the sum order.
                Items.SortDescriptions.Add(new SortDescription("ExternalUsers", ListSortDirection.Descending));
                Items.SortDescriptions.Add(new SortDescription("OrphanUsers", ListSortDirection.Descending));
                _spO365TenantSites = sites;
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads visit and unique-viewer details; of the site queries here, only this one and its
        /// export counterpart pass Connection.
        /// </summary>
        private async Task FetchSitesWithVisitsAndUniqueViewers()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                AuditFilter.Limit = 0;
                SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                PrepareViewFilters();
                List<SPO365TenantSite> sites = await SiteAnalytics.GetTopSitesWithVisitsAndUniqueViewsDetails(Connection, SMResources, AuditFilter);
                HasItems = sites.Count > 0;
                Items = CollectionViewSource.GetDefaultView(sites);
                // The view is ordered by page views descending; the cached list keeps the order
                // the service returned.
                Items.SortDescriptions.Add(new SortDescription("PageViews", ListSortDirection.Descending));
                _spO365TenantSites = sites;
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Shared loader for the size, external sharing and library/list reports; SiteAnalytics is
        /// resolved on first use if it is still null.
        /// </summary>
        private async Task FetchSiteStatistics()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                AuditFilter.Limit = 0;
                SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                PrepareViewFilters();
                if (SiteAnalytics == null)
                {
                    SiteAnalytics = GoverananceConfig.GetInstance<ISiteAnalytics>();
                }

                var sites = await SiteAnalytics.GetSiteStatistics(SMResources, AuditFilter);
                // The library/list report is pre-ordered by total lists plus libraries, and the
                // cache keeps that order. For example, 10 lists + 5 libraries = 15 comes before 12
                // + 0 = 12.
                if (ReportItemType == ReportItemType.TopSitesHighestLibraryList)
                    sites = sites.OrderByDescending(s => s.LibraryCount + s.ListsCount).ToList();
                HasItems = sites.Count > 0;
                Items = CollectionViewSource.GetDefaultView(sites);
                _spO365TenantSites = sites.Cast<SPO365TenantSite>().ToList();
                // Sorting or grouping is added to the view only, after the cache copy has been
                // made.
                switch (ReportItemType)
                {
                    case ReportItemType.Top5SitesBySize:
                        Items.SortDescriptions.Add(new SortDescription("StorageUsage", ListSortDirection.Descending));
                        break;
                    case ReportItemType.SitesWithExternalSharing:
                        // External sharing rows are grouped by sharing capability instead of
                        // sorted.
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("SharingCapability"));
                        break;
                    case ReportItemType.TopSitesHighestLibraryList:
                        Items.SortDescriptions.Add(new SortDescription("ListsCount", ListSortDirection.Descending));
                        Items.SortDescriptions.Add(new SortDescription("LibraryCount", ListSortDirection.Descending));
                        break;
                }
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Turns ViewFilterText into one view filter. It is added to AuditFilter, which goes to the
        /// query, and to ViewFilters, which the UI shows. The column comes from GetSortingColumn,
        /// and the text is also parsed as a SharingCapabilities description.
        /// </summary>
        private void PrepareViewFilters()
        {
            // "Other" is cleared here, so no filter is added for it.
            if (ViewFilterText == "Other") ViewFilterText = string.Empty;
            if (!string.IsNullOrEmpty(ViewFilterText))
            {
                var viewFilters = new List<ViewFilter>()
                {
                    new ViewFilter()
                    {
                        CustomValue = ViewFilterText,
                        SelectedColumn = GetSelectedColumn(GetSortingColumn()),
                        SharingCapabilities = SKHelper.GetEnumFromDescription<SharingCapabilities>(ViewFilterText)
                    }
                };
                foreach (ViewFilter viewFilter in viewFilters)
                {
                    AuditFilter.ViewFilters.Add(viewFilter);
                    ViewFilters.Add(PrepareGovernanceViewFilter(viewFilter));
                }
                // Both texts are cleared after use, so a refresh that calls this again does not
                // add the same filter a second time.
                ViewFilterText = ActivityText = string.Empty;
                // IsFilterApplied counts every entry in ViewFilters, including filters added on
                // earlier calls.
                IsFilterApplied = ViewFilters.Count > 0;
            }
        }

        /// <summary>
        /// Enum type name for filter values: SharingCapabilities for the external sharing report
        /// and an empty string for every other type.
        /// </summary>
        private string PrepareEnumType()
        {
            switch (ReportItemType)
            {
                case ReportItemType.SitesWithExternalSharing:
                    return "SharingCapabilities";
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps the report type to the grid column that a drill-down filter targets. Types not
        /// listed, such as SitesWithLastModified, get an empty name.
        /// </summary>
        private string GetSortingColumn()
        {
            switch (ReportItemType)
            {
                case ReportItemType.Top5SitesBySize:
                case ReportItemType.TopSitesHighestLibraryList:
                case ReportItemType.TopSitesHighestVisitViews:
                case ReportItemType.Top5SitesUsageExternalOrphan:
                    return "Site Name";
                case ReportItemType.TopSites:
                    return "Template";
                case ReportItemType.SitesWithExternalSharing:
                    return "Content Shared with";
            }
            return string.Empty;
        }

        /// <summary>
        /// Loads sites for the templates report, grouped by template and ordered by title
        /// descending.
        /// </summary>
        private async Task FetchTemplatesAndSitesCount()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                // This report's date filter choices leave out DaysAgo, LastWeek and DaysAgoRange.
                DateFilters = Enum.GetValues(typeof(DateFilter)).Cast<DateFilter>().Where(s => s != DateFilter.DaysAgo && s != DateFilter.LastWeek && s != DateFilter.DaysAgoRange).ToList();
                AuditFilter.Limit = 0;
                SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                PrepareViewFilters();
                var sites = await SiteAnalytics.GetSiteStatistics(SMResources, AuditFilter);
                HasItems = sites.Count > 0;
                // The cache is filled from the full result before any narrowing by template.
                _spO365TenantSites = sites.Cast<SPO365TenantSite>().ToList();
                if (!string.IsNullOrEmpty(ViewFilterText))
                {
                    FillAdvanceFilter("Template");
                    var spSites = _spO365TenantSites.Where(s => s.Template.EqualInvariant(ViewFilterText)).ToList();
                    Items = CollectionViewSource.GetDefaultView(spSites);
                }
                else
                {

                    Items = CollectionViewSource.GetDefaultView(sites);
                }
                // The grouping and sort are added to whichever view was chosen above.
                Items.GroupDescriptions.Add(new PropertyGroupDescription("Template"));
                Items.SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Descending));
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Custom widget loader. Columns and filters are set up first; the site statistics are then
        /// fetched, handed to InitCustomWidgetItems and copied into the cache.
        /// </summary>
        private async Task CustomWidgetReport()
        {

            if (SiteAnalytics == null)
                SiteAnalytics = GoverananceConfig.GetInstance<ISiteAnalytics>();
            try
            {
                IsBusy = true;
                InitCustomWidgetColumnsAndFilters();
                var items = await SiteAnalytics.GetSiteStatistics(SMResources, AuditFilter);
                // The rows are cast twice, so the widget and the cache each get their own list.
                InitCustomWidgetItems(items.Cast<SPO365TenantSite>().ToList(), false);
                _spO365TenantSites = items.Cast<SPO365TenantSite>().ToList();
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Leaves search mode: restores the page index saved in _tempPageIndex and, after a 600 ms
        /// pause, rebuilds the view from the cached rows.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            Items = CollectionViewSource.GetDefaultView(_spO365TenantSites);

            switch (ReportItemType)
            {
                case ReportItemType.SitesWithExternalSharing:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SharingCapability"));
                    break;
            }
            // HasItems follows the full cache again, not the last search result.
            HasItems = _spO365TenantSites.Count > 0;
            IsBusy = false;
        }

        /// <summary>
        /// Search works only in view-all, and only on Return with non-blank text. It scans the
        /// cached rows on a pool thread; any other key just sets and clears IsBusy.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    IsBusy = true;
                    if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        // The search runs over the cache, not over Items, so each search starts
                        // from all loaded rows instead of narrowing the previous result.
                        var result = await Task.Run(() => SearchInItems(_spO365TenantSites, SearchText));
                        Items = CollectionViewSource.GetDefaultView(result);
                        HasItems = result.Count > 0;
                    }
                }
                catch (Exception ex)
                {
                    GoverananceConfig.Logger.LogException(ex, string.Empty);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Any active search text is cleared first. View-all then rebuilds the grid through
        /// GenerateControlsAsync, and chart mode reruns GenerateChartControl.
        /// </summary>
        public override async void RefreshReport()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                IsSearchEnabled = false;
                SearchText = null;
            }
            if (IsViewAll)
            {
                if (!string.IsNullOrEmpty(SearchText))
                {
                    CloseSearch();
                }
                await GenerateControlsAsync();
            }
            else
            {
                GenerateChartControl(ReportItemType);
            }
        }

        /// <summary>
        /// Does nothing while IsLoadedManually is set; otherwise the chart reloads with the new
        /// dates.
        /// </summary>
        public void DateFilterChanged()
        {
            if (!IsLoadedManually)
                GenerateChartControl(ReportItemType);
        }

        /// <summary>
        /// Publishes a view-all message tagged with the SP0365SitesWithMostLastActivity chart type.
        /// </summary>
        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.SP0365SitesWithMostLastActivity);
        }

        /// <summary>
        /// Writes the cached rows, not the filtered view, on a pool thread to the Excel path
        /// derived from fileName. The generator is disposed afterwards, and errors are only logged.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (var excelGenerator = new global::Cyrenex.SPMigrator.Services.Common.ExcelGenerator())
                {
                    await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes(_spO365TenantSites, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e, string.Empty);
            }
        }
    }
}
