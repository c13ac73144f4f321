/*
 * Loads web and site data for governance reports and shows it either as a short chart list or as a
 * full, searchable and exportable grid. GenerateChartControl fills the chart path, and
 * GenerateControlsAsync fills the view-all grid path; RefreshReport picks between them from
 * IsViewAll. Each loader sets IsBusy, refreshes the audit filter's dates, queries an analytics
 * service, and then publishes the results through Webs or through Items, the collection view bound
 * to the grid. The loaders also keep the unfiltered results in _rawspWebs or _rawSMWebs.
 * SearchData filters those lists, CloseSearch restores them, and ExportReportToExcel writes them
 * out, so these three depend on a loader having run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using MessageBox = System.Windows.MessageBox;
using Cyrenex.SKGovernance.Services.DashBoard;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.Analytics;
using Cyrenex.SPMigrator.Helper;
using System.Windows.Controls;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System.Reflection;
using MahApps.Metro;
using NormeZo;
using Point = System.Windows.Point;
using Keyboard = System.Windows.Input.Keyboard;
using Cyrenex.SPMigrator.SKModels.Alfresco;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// SMWebGridChartControlViewModel
    /// </summary>
    public class SMWebGridChartControlViewModel : GridControlBase
    {
        /// <summary>
        /// Backing list for the chart path, where each entry wraps one web and, for sharing
        /// reports, its activity count.
        /// </summary>
        private BindableCollection<SMWebItem> webs;
        /// <summary>
        /// Webs
        /// </summary>
        public BindableCollection<SMWebItem> Webs
        {
            get { return webs; }
            set
            {
                // The list is replaced as a whole rather than changed in place, so the
                // notification below is what makes the bound view reload.
                webs = value;
                NotifyOfPropertyChange(() => Webs);
            }
        }

        /// <summary>
        /// Unfiltered results of the size, statistics and custom widget loaders, stored as
        /// SPWebProperties; search, close-search and export on those report types read from here.
        /// </summary>
        private List<SPWebProperties> _rawspWebs;
        /// <summary>
        /// Unfiltered results of PrepareSitesWithNoDocumentActivates only; the search, close-search
        /// and export branches for that report type read this list instead of _rawspWebs.
        /// </summary>
        private List<SMWeb> _rawSMWebs;

        /// <summary>
        /// SMWebGridChartControlViewModel
        /// </summary>
        /// <param name="parentId">SMResource Id</param>
        /// <param name="goverananceConfig">GovernanceConfigPackage</param>
        /// <param name="eventAggregator">IEventAggregator</param>
        /// <param name="reportItemType">ReportItemType</param>
        /// <param name="reportsModule">ReportType</param>
        /// <param name="smResources">List of SMResource</param>
        /// <param name="connection">Connection</param>
        /// <param name="isViewAll">Is ViewAll option executed</param>
        public SMWebGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, SPMigrator.Helper.Common.Connection connection, bool isViewAll = false)
            : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            // IsViewAll makes RefreshReport reload through GenerateControlsAsync instead of
            // GenerateChartControl; it also makes FetchTopSitesBySize fill the full grid, and it
            // enables SearchData.
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// SMWebGridChartControlViewModel
        /// </summary>
        /// <param name="parentId">SMResource Id</param>
        /// <param name="goverananceConfig">GovernanceConfigPackage</param>
        /// <param name="eventAggregator">IEventAggregator</param>
        /// <param name="reportItemType">ReportItemType</param>
        /// <param name="reportsModule">ReportType</param>
        /// <param name="smResources">List of SMResource</param>
        /// <param name="connection">Connection</param>
        /// <param name="graphContext">GraphContext</param>
        /// <param name="filterText">View filter text</param>
        /// <param name="activityName">Activity name</param>
        public SMWebGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, SPMigrator.Helper.Common.Connection connection, GraphContext graphContext, string filterText, string activityName)
            : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            // The custom widget and basic level branches take their title from GraphContext.Name.
            GraphContext = graphContext;
            ViewFilterText = filterText;
            ActivityText = activityName;
            // This constructor always opens the full grid view.
            IsViewAll = true;
        }

        /// <summary>
        /// Generate Pie Chart and DataGrid Data
        /// </summary>
        /// <param name="reportItemType">ReportItemType</param>
        public override async void GenerateChartControl(ReportItemType reportItemType)
        {
            // Cleared first so a column layout from a previous report does not carry over; of the
            // chart loaders, only the non-view-all branch of FetchTopSitesBySize sets it again.
            DataGridColumnOrders = null;
            // Report types without a case keep their current title and data.
            switch (reportItemType)
            {
                case ReportItemType.TopSitesOrListsWithHighestSharingActivity:
                    Title = IsListResources ? "Top lists with highest sharing activities" : "Top sites with highest sharing activities";
                    // Task.Run is given an async void method, so the awaited task ends when that
                    // method reaches its first await; the data arrives later through property
                    // notifications.
                    await Task.Run(PrepareSitesOrListsHighestSharingActivity);
                    break;
                case ReportItemType.TopSharedSitesBySize:
                    Title = "Top sites by size";
                    await Task.Run(FetchTopSitesBySize);
                    break;
                case ReportItemType.WebsStatistics:
                    Title = "Web statistics";
                    await Task.Run(GetWebStatistics);
                    break;
                case ReportItemType.SitesWithNoDocumentActivities:
                    Title = "Sites with no document activities";
                    await Task.Run(PrepareSitesWithNoDocumentActivates);
                    break;
                case ReportItemType.CustomWidgetReport:
                    Title = GraphContext.Name;
                    // CustomWidgetReport returns a Task, so unlike the other cases it is awaited
                    // until it finishes.
                    await CustomWidgetReport();
                    break;
            }
        }

        /// <summary>
        /// Resolves the site analytics service on first use, prepares columns and filters, and then
        /// loads sub-web statistics with true as the third argument. Every returned item is cast to
        /// SPO365Web, so an item of another type throws InvalidCastException, which is logged
        /// below.
        /// </summary>
        private async Task CustomWidgetReport()
        {
            if (SiteAnalytics == null)
                SiteAnalytics = GoverananceConfig.GetInstance<ISiteAnalytics>();

            try
            {
                IsBusy = true;
                InitCustomWidgetColumnsAndFilters();

                var items = await SiteAnalytics.GetSubWebStatistics(SMResources, AuditFilter, true);
                InitCustomWidgetItems(items.Cast<SPO365Web>().ToList());
                // Stored only after the items have been built, so a failure in
                // InitCustomWidgetItems leaves the previous raw list in place.
                _rawspWebs = items;
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                // Cleared on success and on failure alike, so the busy indicator cannot stick.
                IsBusy = false;

            }
        }

        /// <summary>
        /// Loads webs ordered by size. In view-all mode, it binds every returned web to the grid.
        /// Otherwise, it fills Webs with a fixed three-column layout for the chart card.
        /// </summary>
        private async void FetchTopSitesBySize()
        {
            try
            {
                IsBusy = true;
                // Dates are filled in before the query so that the filter reflects the current
                // date selection.
                FillAuditFilterDate();
                DateFilterVisibility = Visibility.Collapsed;
                // Removes the three access-based date options from the choices offered for this
                // report.
                DateFilters = Enum.GetValues(typeof(DateFilter)).Cast<DateFilter>().Where(s => s != DateFilter.AccessAsOfToday && s != DateFilter.AccessSinceLast180Days && s != DateFilter.AccessSinceLast365Days).ToList();

                IStatistics stats = GoverananceConfig.GetInstance<IStatistics>();

                // The query uses whatever Limit the filter carries at this point; the view-all
                // branch sets Limit to 0 only after this call, which affects later queries that
                // reuse the filter.
                _rawspWebs = await stats.GetTopWebsbySize(SMResources, AuditFilter);

                HasItems = _rawspWebs.Count > 0;

                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());

                    // The collection view is created through the dispatcher because this method
                    // can run on a thread pool thread under Task.Run.
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        Items = CollectionViewSource.GetDefaultView(_rawspWebs);
                    }));
                }
                else
                {
                    // Column indexes 0 to 2 fix the display order of the three columns named in
                    // SelectedColumnNames below.
                    DataGridColumnOrders = new List<DataGridHeader>()
                        {
                            new DataGridHeader(){ Name = "Web Title", ColumnIndex = 0 },
                            new DataGridHeader(){ Name = "Site Url", ColumnIndex = 1 },
                            new DataGridHeader(){ Name = "Total Size", ColumnIndex = 2 }
                        };

                    SelectedColumnNames = new List<string>()
                    {
                        "Web Title",
                        "Site Url",
                        "Total Size"
                    };

                    // Each web is wrapped without a count; only the sharing report sets Count.
                    Webs = new BindableCollection<SMWebItem>(_rawspWebs.Select(w => new SMWebItem { SMWeb = w }).ToList());
                }
            }
            catch (Exception ex) { GoverananceConfig.Logger.LogException(ex); }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Loads sub-web statistics into the grid, grouped by site collection. It is used both by
        /// the web statistics report and by the recent web activities card.
        /// </summary>
        private async void GetWebStatistics()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                DateFilterVisibility = Visibility.Collapsed;
                DateFilters = Enum.GetValues(typeof(DateFilter)).Cast<DateFilter>().Where(s => s != DateFilter.AccessAsOfToday && s != DateFilter.AccessSinceLast180Days && s != DateFilter.AccessSinceLast365Days).ToList();
                // Unlike FetchTopSitesBySize, Limit is set before the query runs.
                AuditFilter.Limit = 0;

                // The third argument is false only for RecentWebActivities. SiteAnalytics is used
                // as already assigned; this method does not resolve it the way CustomWidgetReport
                // does.
                _rawspWebs = await SiteAnalytics.GetSubWebStatistics(SMResources, AuditFilter, ReportItemType != ReportItemType.RecentWebActivities);
                HasItems = _rawspWebs.Count > 0;

                SelectedColumnNames = new List<string>(GetSelectedColumnNames());

                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    Items = CollectionViewSource.GetDefaultView(_rawspWebs);
                    // Grouping uses the SiteCollectionUrl property name, so the grid shows one
                    // group per site collection.
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SiteCollectionUrl"));
                }));
            }
            catch (Exception ex) { GoverananceConfig.Logger.LogException(ex); }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Generate DataGrid Functionality Here
        /// </summary>
        public override async Task GenerateControlsAsync()
        {

            // View-all counterpart of GenerateChartControl. Most cases set the grid column names
            // before loading, and report types without a case load nothing.
            switch (ReportItemType)
            {
                // TopEmptySites falls through and loads the same size data as
                // TopSharedSitesBySize.
                case ReportItemType.TopEmptySites:
                case ReportItemType.TopSharedSitesBySize:
                    Title = "Top sites by size";
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetWebsBySize());
                    await Task.Run(() => FetchTopSitesBySize());
                    break;
                case ReportItemType.SitesWithNoDocumentActivities:
                    Title = "Sites with no document activities";
                    // Column order is set before the column names so the grid can lay out the
                    // eight activity columns in sequence.
                    CreateActivityColumnsOrders();
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetSitesWithNoDocumentActivates());
                    await Task.Run(PrepareSitesWithNoDocumentActivates);
                    break;
                case ReportItemType.InActiveSites:
                    Title = "Inactive sites";
                    // Awaited directly, so the collection view is created on the caller's context
                    // when the query returns.
                    await PrepareInActiveSites();
                    break;
                // The dashboard's sites and subsites card: every web, the root webs included
                // (loaded on this thread, as the grid's view is bound here).
                case ReportItemType.RecentWebActivities:
                    Title = "Sites and subsites";
                    // Called without Task.Run or await; as an async void method, it runs on this
                    // thread until its first await.
                    GetWebStatistics();
                    break;
                case ReportItemType.WebsStatistics:
                    Title = "Web statistics";
                    DateFilterVisibility = Visibility.Collapsed;
                    // Web columns for the overview report type, with false as the third option.
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetFilterColumns(SPItemType.Web, ReportType.Overview, false));
                    await Task.Run(GetWebStatistics);
                    break;
                case ReportItemType.BasicLevel:
                case ReportItemType.CustomWidgetReport:
                    Title = GraphContext.Name;
                    // Task.Run with a Task-returning method unwraps it, so this await lasts until
                    // the custom report has finished.
                    await Task.Run(CustomWidgetReport);
                    break;
            }
        }

        /// <summary>
        /// The dashboard's inactive sites card: the chosen sites with no change in the period (those
        /// its active sites count leaves out).
        /// </summary>
        private async Task PrepareInActiveSites()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                // Limit 0 is applied before the query, as in the other view-all loaders.
                AuditFilter.Limit = 0;
                // The service returns active and inactive sites together; keeping only the entries
                // where IsActive is false leaves the inactive ones.
                var sites = (await SiteAnalytics.GetActiveAndInActiveSites(SMResources, AuditFilter)).Where(s => !s.IsActive).ToList();
                // Assigned without the dispatcher, since the await above resumes on the caller's
                // synchronization context when it has one.
                Items = CollectionViewSource.GetDefaultView(sites);
                HasItems = sites.Count > 0;
            }
            catch (Exception ex) { GoverananceConfig.Logger.LogException(ex); }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Fixes the display order of the eight activity columns by their header names, with
        /// indexes 0 to 7.
        /// </summary>
        private void CreateActivityColumnsOrders()
        {
            DataGridColumnOrders = new List<DataGridHeader>()
                {
                    new DataGridHeader(){ Name = "User Name", ColumnIndex = 0 },
                    new DataGridHeader(){ Name = "Activity Date", ColumnIndex = 1 },
                    new DataGridHeader(){ Name = "Activity", ColumnIndex = 2 },
                    new DataGridHeader(){ Name = "Activity On", ColumnIndex = 3 },
                    new DataGridHeader(){ Name = "Activity Path", ColumnIndex = 4 },
                    new DataGridHeader(){ Name = "Details", ColumnIndex = 5 },
                    new DataGridHeader(){ Name = "Site Name", ColumnIndex = 6 },
                    new DataGridHeader(){ Name = "Web Title", ColumnIndex = 7 },
                };
        }

        /// <summary>
        /// Get Sites Or Lists With Highest Sharing Activity
        /// </summary>
        public async void PrepareSitesOrListsHighestSharingActivity()
        {
            try
            {
                IsBusy = true;
                // The audit filter is set up for sharing: no per-user rows, only the sharing
                // operation list, and at most 10 results.
                AuditFilter.IncludeUser = false;
                AuditFilter.AuditOperations = OperationConstant.ListOfSharingActivies;
                AuditFilter.Limit = 10;
                FillAuditFilterDate();
                TotalCountVisibility = Visibility.Visible;
                TotalCountMessage = "Total Sharing Activities";

                // With more than one resource, the first resource's object type picks the header,
                // so two list resources give "Top Lists". With one resource or none, the header is
                // always "Top Sites". The title, by contrast, follows IsListResources.
                SelectedColumnNames = new List<string>() { SMResources.Count > 1
                    ? SMResources[0].SPSiteObject == SharePointSiteObject.List ? "Top Lists" : "Top Sites"
                    : "Top Sites", "Activities Count" };

                // The result carries a count per web plus an overall total across all of them.
                TotalActivityCount<SMWeb> sites = await SharingAnalytics.GetSitesOrListsWithHighestSharingActivity(SMResources, AuditFilter);

                HasItems = sites.ActivityCounts.Count > 0;
                // Formatted as a whole number with en-US grouping regardless of the machine
                // culture, so 12345 shows as "12,345".
                TotalCount = sites.TotalCount.ToString("N0", new CultureInfo("en-US"));
                // Pairs each web with its sharing count for the chart.
                Webs = new BindableCollection<SMWebItem>(sites.ActivityCounts.Select(s => new SMWebItem { SMWeb = s.Property, Count = s.Count }));
            }
            catch (Exception ex) { GoverananceConfig.Logger.LogException(ex); }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Prepare Sites With No Document Activates
        /// </summary>
        public async void PrepareSitesWithNoDocumentActivates()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                AuditFilter.Limit = 0;
                DateFilterVisibility = Visibility.Collapsed;
                // Column names are taken before the query, so they are ready when the data is
                // bound.
                SelectedColumnNames = new List<string>(GetSelectedColumnNames());

                var sites = await DocumentsAnalytics.GetTopSitesWithoutDocumentActivities(SMResources, AuditFilter);
                HasItems = sites.Count > 0;

                if (sites != null)
                {
                    // Items that are not SMWeb become entries with a null SMWeb here, whereas the
                    // Cast calls below throw for them.
                    Webs = new BindableCollection<SMWebItem>(sites.Select(s => new SMWebItem { SMWeb = s as SMWeb }));

                    // Awaiting the dispatcher operation makes _rawSMWebs below get set only after
                    // the view, sorted by Title ascending, has been built on the UI thread.
                    await Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                     {
                         Items = CollectionViewSource.GetDefaultView(sites.Cast<SMWeb>().ToList());
                         Items.SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Ascending));

                     }));

                    _rawSMWebs = sites.Cast<SMWeb>().ToList();
                }
            }
            catch (Exception ex) { GoverananceConfig.Logger.LogException(ex); }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Refreshes the report
        /// </summary>
        public override async void RefreshReport()
        {
            // Any active search is cleared first, so the reloaded data is not shown through an old
            // search term.
            if (!string.IsNullOrEmpty(SearchText))
            {
                IsSearchEnabled = false;
                SearchText = null;
            }

            if (IsViewAll)
            {
                // Column names are cleared so that the view-all branches which set them can
                // rebuild them; the InActiveSites and RecentWebActivities branches do not set them
                // again.
                DataGridColumnNames = null;
                await GenerateControlsAsync();
            }
            else
                GenerateChartControl(ReportItemType);
        }

        /// <summary>
        /// Date Filter changed
        /// </summary>
        public void DateFilterChanged()
        {
            // Skipped when the data was loaded manually, so a date change does not overwrite it.
            if (!IsLoadedManually)
                GenerateChartControl(ReportItemType);
        }

        /// <summary>
        /// Publishes the view all message
        /// </summary>
        public void ViewAll()
        {
            // Only publishes a message with the Web chart type; opening the full view is left to
            // whoever handles that message.
            PublishViewAllMessage(ChartControlType.Web);
        }

        /// <summary>
        /// Searches the grid data
        /// </summary>
        /// <param name="e">KeyEventArgs</param>
        public async void SearchData(KeyEventArgs e)
        {
            // Search applies only to the full grid, and only when Enter is pressed with a
            // non-blank term.
            if (IsViewAll)
            {
                try
                {
                    if (e.Key == Key.Return && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        switch (ReportItemType)
                        {
                            case ReportItemType.TopSitesBySize:
                            case ReportItemType.TopEmptySites:
                            case ReportItemType.TopSharedSitesBySize:
                            case ReportItemType.WebsStatistics:
                                // A web matches if any visible column contains the term, ignoring
                                // case. Numbers are compared as text, so "10" matches a total size
                                // of 2100, and unique permissions are compared through their
                                // Yes/No text. The author, template and language checks cast each
                                // item to SPO365Web. The filtering runs on a thread pool thread.
                                var smWebItems = await Task.Run(() => new List<SPWebProperties>(_rawspWebs.Where(item => (IsColumAvailable("Site Url") && !string.IsNullOrEmpty(item.SiteUrl) && item.SiteUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Site Collection Url") && !string.IsNullOrEmpty(item.SiteCollectionUrl) && item.SiteCollectionUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Unique Permissions") && BooleanToYesNoText(item.HasUniqueRoleAssignments).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Description") && !string.IsNullOrEmpty(item.Description) && item.Description.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Depth") && item.DepthCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Total Size") && item.TotalSize.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Total Files") && item.TotalFileCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Total Libraries") && item.LibraryCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Total Lists") && item.ListsCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Total Items") && item.ItemsCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Indirect Sub Webs") && item.IndirectWebsCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Web Title") && !string.IsNullOrEmpty(item.WebTitle) && item.WebTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Primary Admin") && !string.IsNullOrEmpty((item as SPO365Web).Author.Name) && (item as SPO365Web).Author.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Web Template") && !string.IsNullOrEmpty((item as SPO365Web).WebTemplate) && (item as SPO365Web).WebTemplate.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                || (IsColumAvailable("Language") && !string.IsNullOrEmpty((item as SPO365Web).Language.ToString()) &&
                                (item as SPO365Web).Language.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))).ToList()));

                                HasItems = smWebItems.Count > 0;
                                // The await resumes on the caller's context, so the view is built
                                // there rather than on the thread that filtered.
                                Items = CollectionViewSource.GetDefaultView(smWebItems);
                                break;
                            case ReportItemType.SitesWithNoDocumentActivities:
                                // Same approach over the no-activity list, with fewer columns.
                                // Here unique permissions are compared through the bool's own
                                // text, "True" or "False", rather than Yes/No.
                                List<SMWeb> smWebs = await Task.Run(() => new List<SMWeb>(_rawSMWebs.Where(item => (IsColumAvailable("Site Url") && !string.IsNullOrEmpty(item.SiteUrl) && item.SiteUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                               || (IsColumAvailable("Site Collection Url") && !string.IsNullOrEmpty(item.SiteCollectionUrl) && item.SiteCollectionUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                               || (IsColumAvailable("Unique Permissions") && item.HasUniqueRoleAssignments.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                               || (IsColumAvailable("Web Title") && !string.IsNullOrEmpty(item.WebTitle) && item.WebTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                               || (IsColumAvailable("Created by") && !string.IsNullOrEmpty((item as SPO365Web).Author.Name) && (item as SPO365Web).Author.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))).ToList()));

                                HasItems = smWebs.Count > 0;

                                Items = CollectionViewSource.GetDefaultView(smWebs);
                                break;
                        }
                    }
                }
                catch (Exception ex) { GoverananceConfig.Logger.LogException(ex); }
                finally { IsBusy = false; }
            }
        }

        /// <summary>
        /// Close Search option
        /// </summary>
        public async void CloseSearch()
        {
            // Restores the page index that was saved when the search began.
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;

            // Waits 600 ms with IsBusy set before swapping the unfiltered data back in.
            await Task.Delay(600);

            switch (ReportItemType)
            {
                case ReportItemType.TopSitesBySize:
                case ReportItemType.TopEmptySites:
                case ReportItemType.TopSharedSitesBySize:
                case ReportItemType.WebsStatistics:
                    Items = CollectionViewSource.GetDefaultView(_rawspWebs);
                    // Cleared before adding so that repeated closes do not stack group levels. All
                    // four report types get grouped by site collection here, including the size
                    // reports whose first view had no grouping.
                    Items.GroupDescriptions.Clear();
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SiteCollectionUrl"));
                    HasItems = _rawspWebs.Count > 0;
                    break;
                case ReportItemType.SitesWithNoDocumentActivities:
                    // The Title sort applied when this report was first loaded is not reapplied
                    // here.
                    Items = CollectionViewSource.GetDefaultView(_rawSMWebs);
                    HasItems = _rawSMWebs.Count > 0;
                    break;

            }
            IsBusy = false;
        }

        /// <summary>
        /// Export Excel Report
        /// </summary>
        public async override Task ExportReportToExcel(string fileName)
        {
            try
            {
                // The generator is disposed when the switch ends, after the awaited export has
                // completed.
                using (var excelGenerator = new ExcelGenerator())
                {
                    switch (ReportItemType)
                    {
                        case ReportItemType.TopSitesBySize:
                        case ReportItemType.TopEmptySites:
                        case ReportItemType.TopSharedSitesBySize:
                        case ReportItemType.WebsStatistics:
                            await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes(_rawspWebs, GetExcelPath(fileName)));


                            break;
                        case ReportItemType.SitesWithNoDocumentActivities:
                            await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes(_rawSMWebs, GetExcelPath(fileName)));
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }

        /// <summary>
        /// Builds a table with one column for each public property of SPWebProperties and one row
        /// for each raw web. The columns are added by name only, so they default to string type.
        /// </summary>
        private async Task<DataTable> ExportWeb()
        {
            using (DataTable dt = new DataTable())
            {

                //Create Columns  
                foreach (PropertyInfo propertyInfo in typeof(SPWebProperties).GetProperties())
                {
                    dt.Columns.Add(propertyInfo.Name);
                }
                // The property list is read once and reused for every row.
                IList<PropertyInfo> props = new List<PropertyInfo>(typeof(SPWebProperties).GetProperties());
                //Add Rows  
                if (_rawspWebs != null)
                {
                    foreach (SPWebProperties item in _rawspWebs)
                    {
                        try
                        {


                            DataRow dr = dt.NewRow();
                            foreach (PropertyInfo prop in props)
                            {
                                // Null values, and values whose text equals DateTime.MinValue as
                                // printed in en-US format, are left empty instead of being
                                // written.
                                if (prop.GetValue(item, null) != null && prop.GetValue(item, null).ToString() != "1/1/0001 12:00:00 AM")
                                {
                                    dr[prop.Name] = prop.GetValue(item, null);
                                }
                            }

                            // A row is added only if every property was copied; an exception drops
                            // that row, logs the error, and moves on to the next web.
                            dt.Rows.Add(dr);
                        }
                        catch (Exception ex)
                        {
                            GoverananceConfig.Logger.LogException(ex);
                        }
                    }
                }

                // The table is built synchronously and wrapped in a completed task.
                return await Task.FromResult(dt);
            }
        }
    }
}
