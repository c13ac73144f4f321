/*
 * Loads user-centred governance reports and shows them either as a compact tile grid or as a full,
 * searchable and exportable grid. The value of IsViewAll picks the path. GenerateChartControl
 * fills the compact tile through SmallGriditems. GenerateControlsAsync fills the full grid through
 * the inherited Items view and its column lists. Each loader sets audit filter fields, queries an
 * analytics service with SMResources, and then publishes the results to bound properties, toggling
 * IsBusy around the work. The no-activity, orphaned-user and custom loaders also keep the raw
 * users in _smUsers, which the search, close-search and Excel/CSV export methods later read
 * instead of querying again.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    public class SMUserGridChartControlViewModel : GridControlBase
    {
        /// <summary>
        /// Cached user rows from the last no-activity, orphaned or custom load. SearchData filters
        /// it, CloseSearch restores from it, and GetSMUsersTable exports it. Only those three
        /// loaders assign it, so other report types leave it unchanged, or null if none has run.
        /// </summary>
        private List<SMUserItem> _smUsers;
        /// <summary>
        /// Backing field for the compact tile view. The full view-all grid binds to the inherited
        /// Items instead.
        /// </summary>
        private ICollectionView smallGriditems;

        public ICollectionView SmallGriditems
        {
            get { return smallGriditems; }
            set 
            {
                smallGriditems = value;
                // Raises the change notification so a bound tile grid rebinds to the new view.
                NotifyOfPropertyChange(() => SmallGriditems);
            }
        }
        /// <summary>
        /// True only while ViewAll publishes its message, so a DateFilterChanged call raised in
        /// that window does not reload the report.
        /// </summary>
        private bool isViewAllClicked;
        /// <summary>
        /// Constructor for the standard widgets; isViewAll chooses between the compact tile path
        /// and the full grid path for later refreshes.
        /// </summary>
        public SMUserGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewAll = false)
            : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Constructor for graph-context driven widgets; it always uses the full grid and carries
        /// the filter and activity text into the base properties.
        /// </summary>
        public SMUserGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator,
            ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, GraphContext graphContext, string filterText, string activityName)
            : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources,
                  connection, graphContext)
        {
            IsViewAll = true;
            GraphContext = graphContext;
            ViewFilterText = filterText;
            ActivityText = activityName;
        }
        /// <summary>
        /// Sets the tile title and starts the matching loader on a background task without awaiting
        /// it, so this returns before data arrives; DepartmentLevelActivity only sets a title and
        /// loads nothing, and unlisted types do nothing.
        /// </summary>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.ExternalSharingAnalysis:
                    Title = "Top users with highest sharing activities";
                    Task.Run(() => PrepareUsersHighestSharingActivity());
                    break;
                case ReportItemType.PopularUserActivities:
                    Title = "Top users with highest activities";
                    Task.Run(() => PreaprePopularUsersAsync());
                    break;
                case ReportItemType.TopExternalUsers:
                    Title = "Top external users with highest activities";
                    TotalCountMessage = "Total External Activities";
                    Task.Run(() => PrepareTopExternalUsers());
                    break;
                case ReportItemType.UsersWithNoActivity:
                    Title = "Users with no activity";
                    Task.Run(() => PrepareUsersWithNoActivity());
                    break;
                case ReportItemType.TopVisitors:
                    Title = "Top visitors with highest activities";
                    TotalCountMessage = "Total visitors activities in top visitors with highest activities";
                    Task.Run(() => PrepareTopVisitors());
                    break;
                case ReportItemType.OrphanedUsers:
                    Title = "Orphaned users";
                    DateFilterVisibility = Visibility.Collapsed;
                    Task.Run(() => PrepareOrphandUsers());
                    break;
                case ReportItemType.MostActiveDocuments:
                    Title = "Top users with highest document activities";
                    Task.Run(() => PrepareUsersWithHighestDocumentActivities());
                    break;
                case ReportItemType.ExternalDocumentSharingAnalysis:
                    Title = "Top external users with highest document activities";
                    Task.Run(() => PrepareExternalDocumentActivities());
                    break;
                case ReportItemType.DepartmentLevelActivity:
                    Title = "Document activities by department";
                    break;

                case ReportItemType.CustomRepport:
                    // Reads GraphContext.Name, which only the graph-context constructor assigns in
                    // this class.
                    Title = GraphContext.Name;
                    Task.Run(CustomWidgetReport);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Full-grid counterpart of GenerateChartControl, used when IsViewAll is true; only
        /// orphaned, no-activity, basic-level and custom types are handled here, and each sets its
        /// column order and names before loading.
        /// </summary>
        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.OrphanedUsers:
                    Title = "Orphaned users";
                    DateFilterVisibility = Visibility.Collapsed;
                    // Default column order for the orphaned grid: Name, Email, then Site
                    // Collection Url at indexes 0 to 2.
                    DataGridColumnOrders = new List<DataGridHeader>
                {
                    new DataGridHeader{Name="Name",ColumnIndex=0},
                    new DataGridHeader{Name="Email",ColumnIndex=1},
                    new DataGridHeader{Name="Site Collection Url",ColumnIndex=2}

                };
                    // The same helper gives the orphaned columns with true and the no-activity
                    // columns with false.
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetOrphanUserColumns(true));
                    await Task.Run(() => PrepareOrphandUsers());
                    break;

                case ReportItemType.UsersWithNoActivity:
                    Title = "Users with no activity";
                    DataGridColumnOrders = new List<DataGridHeader>
                {
                    new DataGridHeader{Name="Name",ColumnIndex=0},
                    new DataGridHeader{Name="Site Collection Url",ColumnIndex=1},
                    new DataGridHeader{Name="Is Site Admin",ColumnIndex=2}
                };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetOrphanUserColumns(false));
                    await Task.Run(() => PrepareUsersWithNoActivity());
                    break;

                case ReportItemType.BasicLevel:
                // BasicLevel and CustomRepport share the custom-widget path, with the date filter
                // hidden.
                case ReportItemType.CustomRepport:
                    Title = GraphContext.Name;
                    DateFilterVisibility = Visibility.Collapsed;
                    await CustomWidgetReport();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Preparing users who has highest sharing activity
        /// </summary>
        public async void PrepareUsersHighestSharingActivity()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                // Limits the sharing query to the ten top users, counted over the sharing
                // operations listed in OperationConstant.
                AuditFilter.IncludeUser = true;
                AuditFilter.AuditOperations = OperationConstant.ListOfSharingActivies;
                AuditFilter.Limit = 10;
                TotalCountVisibility = Visibility.Visible;
                TotalCountMessage = "Total Sharing Activities";
                SelectedColumnNames = new List<string> { "Top Users", "Activities Count" };
                var topActivities = await SharingAnalytics.GetUsersWithHighestSharingActivity(SMResources, AuditFilter);
                HasItems = topActivities.ActivityCounts.Count > 0;
                if (topActivities != null)
                {
                    // Formats the total with US thousands separators, for example 12345 becomes
                    // "12,345".
                    TotalCount = topActivities.TotalCount.ToString("N0", new CultureInfo("en-US"));
                    // Projects each activity count into an SMUserItem so the tile can show user
                    // and count in its two columns.
                    SmallGriditems = CollectionViewSource.GetDefaultView(topActivities.ActivityCounts.Select(s => new SMUserItem
                    {
                        SMUser = s.Property,
                        Count = s.Count
                    }));
                }

            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Preparing popular users
        /// </summary>
        public async void PreaprePopularUsersAsync()
        {
            try
            {
                IsBusy = true;
                TotalCountMessage = "Total Activities";
                TotalCountVisibility = Visibility.Visible;
                FillAuditFilterDate();
                // Popular users are capped at five rows, unlike the ten used for sharing activity.
                AuditFilter.Limit = 5;
                SelectedColumnNames = new List<string> { "Top Users", "Activities Count" };
                var popularUsers = await UserAnalytics.GetPopularUserActivities(SMResources, AuditFilter);
                HasItems = popularUsers.ActivityCounts.Count > 0;
                // The total is set before the ActivityCounts null check, and the same N0 US format
                // gives 1500 as "1,500".
                TotalCount = popularUsers.TotalCount.ToString("N0", new CultureInfo("en-US"));
                if (popularUsers.ActivityCounts != null)
                {
                    SmallGriditems = CollectionViewSource.GetDefaultView(popularUsers.ActivityCounts.Select(s => new SMUserItem
                    {
                        SMUser = s.Property,
                        Count = s.Count
                    }));
                }

            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Preparing top external users
        /// </summary>
        public async void PrepareTopExternalUsers()
        {
            try
            {
                IsBusy = true;
                TotalCountVisibility = Visibility.Visible;
                TotalCountMessage = "Total External Activities";
                SelectedColumnNames = new List<string> { "Top Users", "Activities Count" };
                FillAuditFilterDate();
                // No limit is set here, so whatever Limit the audit filter already holds carries
                // over from the previous load.
                var users = await UserAnalytics.GetTopExternalUserActivities(SMResources, AuditFilter);
                TotalCount = users.TotalCount.ToString("N0", new CultureInfo("en-US"));
                HasItems = users.ActivityCounts.Count > 0;
                SmallGriditems = CollectionViewSource.GetDefaultView(users.ActivityCounts.Select(s => new SMUserItem
                {
                    SMUser = s.Property,
                    Count = s.Count
                }));
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Preparing users with no activity
        /// </summary>
        public async void PrepareUsersWithNoActivity()
        {
            try
            {
                IsBusy = true;
                TotalCountVisibility = Visibility.Collapsed;
                // View-all mode sets the limit to 0; the tile keeps whatever limit the filter
                // already holds.
                AuditFilter.Limit = IsViewAll ? 0 : AuditFilter.Limit;
                var u = (await UserAnalytics.GetUsersWithNoActivity(SMResources, AuditFilter));

                var users = u;
                if (users != null)
                {
                    if (IsViewAll)
                    {
                        // This method runs from Task.Run, so the collection view and its grouping
                        // are built on the UI dispatcher because a WPF CollectionView is tied to
                        // the thread that creates it.
                        await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                            Items = CollectionViewSource.GetDefaultView(users);
                            // Groups the full grid by site collection so each site's inactive
                            // users appear together.
                            Items.GroupDescriptions.Add(new PropertyGroupDescription("SiteCollectionUrl"));

                        }));
                    }
                    else
                    {
                        // The tile shows three fixed columns, with rows sorted by user name.
                        SelectedColumnNames = new List<string> { "Name", "Email", "Is Site Admin" };
                        SmallGriditems = CollectionViewSource.GetDefaultView(users.Select(s => new SMUserItem
                        {
                            SMUser = s
                        }).OrderBy(s => s.SMUser.Name));
                    }
                    // Keeps the unsorted, ungrouped list for later search, close-search and
                    // export.
                    _smUsers = users.Select(s => new SMUserItem
                    {
                        SMUser = s
                    }).ToList();
                    HasItems = users.Count > 0;
                }
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Get Top Visitors
        /// </summary>
        public async void PrepareTopVisitors()
        {
            try
            {
                IsBusy = true;
                TotalCountVisibility = Visibility.Visible;
                // The message is set to "Total Visitors" here, replacing the longer text that
                // GenerateChartControl assigned just before starting this load.
                TotalCountMessage = "Total Visitors";

                SelectedColumnNames = new List<string> { "Top Users", "Activities Count" };

                FillAuditFilterDate();
                var popularUsers = await UserAnalytics.GetTopVisitors(SMResources, AuditFilter);
                TotalCount = popularUsers.TotalCount.ToString("N0", new CultureInfo("en-US"));
                HasItems = popularUsers.ActivityCounts.Count > 0;
                SmallGriditems = CollectionViewSource.GetDefaultView(popularUsers.ActivityCounts.Select(s => new SMUserItem
                {
                    SMUser = s.Property,
                    Count = s.Count
                }));
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }



        /// <summary>
        /// Preparing Orphand users
        /// </summary>
        public async void PrepareOrphandUsers()
        {
            try
            {
                IsBusy = true;
                TotalCountVisibility = Visibility.Collapsed;

                // The date filter is filled even though the orphaned views hide the date picker,
                // so the request uses the current date bounds.
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    // View-all uses a limit of 0 and the configurable column set; the tile uses a
                    // limit of 10 and three fixed columns.
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                }
                else
                {
                    AuditFilter.Limit = 10;
                    SelectedColumnNames = new List<string> { "Name", "Email", "Site Collection Url" };
                }
                var u = (await UserAnalytics.GetDeadAccounts(SMResources, AuditFilter));

                var users = u;
                if (users != null)
                {
                    if (IsViewAll)
                    {
                        await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Items = CollectionViewSource.GetDefaultView(users);
                            // The full orphaned grid is sorted by site collection URL rather than
                            // grouped; CloseSearch later rebuilds it grouped by that URL instead.
                            Items.SortDescriptions.Add(new SortDescription("SiteCollectionUrl", ListSortDirection.Ascending));
                        }));
                    }
                    else
                    {
                        SmallGriditems = CollectionViewSource.GetDefaultView(users.Select(s => new SMUserItem
                        {
                            SMUser = s
                        }));
                    }
                    // Same caching as the no-activity loader, so search and export work on the
                    // orphaned list too.
                    _smUsers = users.Select(s => new SMUserItem
                    {
                        SMUser = s
                    }).ToList();
                    HasItems = users.Count > 0;
                }

            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Users with highest document activities
        /// </summary>
        public async void PrepareUsersWithHighestDocumentActivities()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                SelectedColumnNames = new List<string> { "Top Users", "Activities Count" };
                // Document-activity loaders do not touch the total count fields, so whatever
                // TotalCount and its visibility held before stay on screen.
                var popularUsers =
                await DocumentsAnalytics.GetTopUsersWithHighestActivities(SMResources, AuditFilter);
                // HasItems is only updated when counts come back, so a null result keeps the
                // previous value.
                if (popularUsers.ActivityCounts != null)
                {
                    HasItems = popularUsers.ActivityCounts.Count > 0;
                    SmallGriditems = CollectionViewSource.GetDefaultView(popularUsers.ActivityCounts.Select(s => new SMUserItem
                    {
                        SMUser = s.Property,
                        Count = s.Count
                    }));
                }
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// External document activities
        /// </summary>
        public async void PrepareExternalDocumentActivities()
        {
            try
            {
                IsBusy = true;
                SelectedColumnNames = new List<string> { "Top Users", "Activities Count" };
                FillAuditFilterDate();
                var popularUsers
                = await DocumentsAnalytics.GetTopExternalUsersWithHighestActivities(SMResources, AuditFilter);
                // Same flow as the internal document loader, but the query counts external users
                // only.
                if (popularUsers.ActivityCounts != null)
                {
                    HasItems = popularUsers.ActivityCounts.Count > 0;
                    SmallGriditems = CollectionViewSource.GetDefaultView(popularUsers.ActivityCounts.Select(s => new SMUserItem
                    {
                        SMUser = s.Property,
                        Count = s.Count
                    }));
                }
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads users for a graph-context defined widget and hands them to the base class to build
        /// columns and rows; it is awaited from GenerateControlsAsync but started unawaited from
        /// GenerateChartControl.
        /// </summary>
        private async Task CustomWidgetReport()
        {
            // Resolves the user analytics service on first use; this sits outside the try, so a
            // failure here propagates to the caller instead of being logged.
            if (UserAnalytics == null)
                UserAnalytics = GoverananceConfig.GetInstance<IUserAnalytics>();

            try
            {
                IsBusy = true;
                // Columns and filters must be set up before GetUsers, because the request reads
                // AuditFilter.
                InitCustomWidgetColumnsAndFilters();
                var items = (await UserAnalytics.GetUsers(SMResources, AuditFilter));
                // The false argument is passed through to the base builder; the same items are
                // then cached below for export.
                InitCustomWidgetItems(items, false);
                _smUsers = items.Select(u => new SMUserItem { SMUser = u }).ToList();
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears any active search first so the reload is not filtered, then reloads with the
        /// full-grid or tile path to match the current mode.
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
                await GenerateControlsAsync();
            }
            else
                GenerateChartControl(ReportItemType);
        }

        /// <summary>
        /// Leaves search mode and rebuilds the full grid from the cached users, restoring the page
        /// index saved in _tempPageIndex.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            // Short fixed pause with IsBusy set before the view is rebuilt.
            await Task.Delay(600);
            switch (ReportItemType)
            {
                case ReportItemType.UsersWithNoActivity:
                case ReportItemType.OrphanedUsers:

                    // Only the no-activity and orphaned types are rebuilt; other types keep their
                    // filtered view.
                    Items = CollectionViewSource.GetDefaultView(_smUsers.Select(s => s.SMUser));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SiteCollectionUrl"));
                    break;
            }
            IsBusy = false;
        }
        /// <summary>
        /// Full-grid search that runs only when Enter is pressed with non-blank text; it filters
        /// the cached users in memory without querying the service again.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        switch (ReportItemType)
                        {
                            case ReportItemType.UsersWithNoActivity:
                            case ReportItemType.OrphanedUsers:

                                var smUserItems = await Task.Run(() => new List<SMUserItem>(_smUsers.Where(item =>
                                (IsColumAvailable("Web Title") && item.SMUser.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Email") && item.SMUser.Email.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Is Site Admin") && item.SMUser.IsSiteAdmin.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Guest") && item.SMUser.IsShareByEmailGuestUser.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Site Collection Url") && item.SMUser.SiteCollectionUrl.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                     (IsColumAvailable("Login Name") && item.SMUser.LoginName.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                     (IsColumAvailable("Name") && item.SMUser.Name.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                     (IsColumAvailable("Id") && item.SMUser.Id.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                     (IsColumAvailable("Is Orphan") && item.SMUser.IsOrphan.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)))));
                                Items = CollectionViewSource.GetDefaultView(smUserItems.Select(s => s.SMUser));
                                // Search results are grouped by name, while CloseSearch groups the
                                // restored list by site collection URL.
                                Items.GroupDescriptions.Add(new PropertyGroupDescription("Name"));
                                HasItems = smUserItems.Count > 0;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    GoverananceConfig.Logger.LogException(ex);
                }
                finally
                {
                    // IsBusy is cleared in every view-all case, even when the key was not Enter.
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Reloads when the date range changes, except while ViewAll is publishing or when
        /// IsLoadedManually is set.
        /// </summary>
        public async void DateFilterChanged()
        {
            if (!isViewAllClicked && !IsLoadedManually)
            {
                if (IsViewAll)
                {
                    await GenerateControlsAsync();
                }
                else
                    GenerateChartControl(ReportItemType);
            }
        }
        /// <summary>
        /// The flag is held only during the publish call, so date-filter events raised while the
        /// view-all screen opens are ignored.
        /// </summary>
        public void ViewAll()
        {
            isViewAllClicked = true;
            // Always sends the orphaned-users chart type, whatever report this instance shows.
            PublishViewAllMessage(ChartControlType.OrphanedUsers);
            isViewAllClicked = false;
        }

        /// <summary>
        /// Exports the cached users to Excel or CSV, with errors logged and not rethrown. Format
        /// index 0 means Excel. Any ".xlsx" is removed from the name and added back only for Excel.
        /// For example, "report.xlsx" becomes "report.xlsx" for Excel and "report" for CSV.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                if (fileName.Contains(".xlsx"))
                {
                    fileName = fileName.Replace(".xlsx", "");
                }
                var path = SelectedExcelFormatIndex == 0 ? fileName + ".xlsx" : fileName;
                var exportDataTable = await GetSMUsersTable();
                // Names the sheet or table "AllData" before it is handed to the generator.
                exportDataTable.TableName = "AllData";
                using (var excelGenerator = new ExcelGenerator())
                {
                    if (SelectedExcelFormatIndex == 0)
                        await Task.Run(() => excelGenerator.CreateExcelDocument(exportDataTable, path));
                    else
                        await Task.Run(() => excelGenerator.CreateExcelDocumentInCSV(exportDataTable, path));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }

        /// <summary>
        /// Builds a table with one text column per public SMUser property and one row per cached
        /// user. If _smUsers is null, only the columns are created. It returns a completed task.
        /// </summary>
        private Task<DataTable> GetSMUsersTable()
        {
            using (var exportDataTable = new DataTable())
            {
                foreach (var property in typeof(SMUser).GetProperties())
                {
                    exportDataTable.Columns.Add(property.Name);
                }
                // Property order matches the column order added above, since both come from the
                // same reflection call.
                IList<PropertyInfo> properties = new List<PropertyInfo>(typeof(SMUser).GetProperties());
                if (_smUsers != null)
                    foreach (var smUser in _smUsers.Select(s => s.SMUser))
                    {
                        try
                        {
                            var row = exportDataTable.NewRow();

                            foreach (var info in properties)
                            {
                                // Leaves a cell empty when the value is null or prints as the
                                // minimum DateTime in US format, so unset dates do not show as
                                // year 1.
                                if (info.GetValue(smUser, null) != null && info.GetValue(smUser, null).ToString() != "1/1/0001 12:00:00 AM")
                                {
                                    row[info.Name] = info.GetValue(smUser, null);
                                }
                            }
                            exportDataTable.Rows.Add(row);
                        }
                        catch (Exception e)
                        {
                            // A failing user is logged and skipped, so one bad row does not stop
                            // the export.
                            GoverananceConfig.Logger.LogException(e);
                        }
                    }
                return Task.FromResult(exportDataTable);
            }
        }
    }
}
