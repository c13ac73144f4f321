/*
 * Fetches group statistics through IUserAnalytics and shows them as a searchable, exportable grid,
 * either as a full view-all list or as a custom widget. GenerateControlsAsync picks the title,
 * column order and column set for each report type. PrepareGroupStatisticsAsync then adds date and
 * view filters to AuditFilter, fetches the rows and builds a grouped or sorted view. The fetched
 * list is cached in _rawGroupStatistics, which SearchData, CloseSearch and ExcelExport all read,
 * so a fetch has to run before them. SearchData filters that cache into a new view, and
 * CloseSearch restores the full list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Helper;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SKGovernance.Services.Contracts;
using Xceed.Wpf.Toolkit;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// IsViewAll decides whether RefreshReport rebuilds the full grid through GenerateControlsAsync
    /// or only redoes the chart card through GenerateChartControl.
    /// </summary>
    public class GroupStatisticsGridControlViewModel : GridControlBase
    {
        /// <summary>
        /// isViewAll defaults to false, so a caller that omits it gets the chart-card refresh path.
        /// </summary>
        public GroupStatisticsGridControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources,
            Connection connection, bool isViewAll = false) : base(parentId, goverananceConfig, eventAggregator,
            reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Takes no parent id or event aggregator and does not set IsViewAll.
        /// </summary>
        public GroupStatisticsGridControlViewModel(GovernanceConfigPackage goverananceConfig, 
            ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection)
            : base(goverananceConfig, reportItemType, reportsModule, smResources, connection)
        {
        }



        /// <summary>
        /// Always sets IsViewAll to true, so this instance fetches in PrepareGroupStatisticsAsync
        /// and refreshes through GenerateControlsAsync.
        /// </summary>
        public GroupStatisticsGridControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources,
            Connection connection, GraphContext graphContext, string filterText, string activityName) : base(parentId, goverananceConfig, eventAggregator,
            reportItemType, reportsModule, smResources, connection, graphContext)
        {
            IsViewAll = true;
            GraphContext = graphContext;
            // Kept until PrepareViewFilters turns it into a view filter and clears it, so the
            // filter is applied once.
            ViewFilterText = filterText;
            ActivityText = activityName;
        }
        /// <summary>
        /// Last full result of GetGroupStatistics; search, close-search and Excel export work from
        /// it, and it is null until a fetch assigns it.
        /// </summary>
        List<GroupStatistics> _rawGroupStatistics;


        /// <summary>
        /// Chart-card setup: GroupStatistics only sets the title and button text,
        /// UserActivityWidget starts a data load, and any other type does nothing.
        /// </summary>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.GroupStatistics:
                    Title = CardButtonContent = "Group statistics";
                    break;
                case ReportItemType.UserActivityWidget:
                    Title = GraphContext.Name;
                    // Task.Run starts CustomWidgetReport without awaiting it, so this method
                    // returns before the data arrives; failures are logged inside
                    // CustomWidgetReport.
                    Task.Run(CustomWidgetReport);
                    break;
            }
        }


        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                // The highest-users report puts Users Count second and passes false below, so rows
                // are sorted by user count instead of grouped.
                case ReportItemType.GroupStatisticsWithHighestUsers:
                    Title = "Group with highest users";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<DataGridHeader>
                    {
                        new DataGridHeader {Name = "Group Name", ColumnIndex = 0},
                        new DataGridHeader {Name = "Users Count", ColumnIndex = 1},
                        new DataGridHeader {Name = "Primary Admin", ColumnIndex = 2},
                        new DataGridHeader {Name = "Site Collection Url", ColumnIndex = 3}
                    };
                    DataGridColumnNames =
                        new BindableCollection<DataGridHeader>(ModelHelper.GetGroupWithHighestUsersColumns());
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    await PrepareGroupStatisticsAsync(false);
                    break;
                // Plain group statistics passes true, so rows are grouped by site collection URL.
                case ReportItemType.GroupStatistics:
                    Title = EnumHelper.GetEnumDescription(ReportItemType);
                    DataGridColumnOrders = new List<DataGridHeader>
                    {
                        new DataGridHeader {Name = "Group Name", ColumnIndex = 0},
                        new DataGridHeader {Name = "Primary Admin", ColumnIndex = 1},
                        new DataGridHeader {Name = "Users Count", ColumnIndex = 2},
                        new DataGridHeader {Name = "Site Collection Url", ColumnIndex = 3}
                    };
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.PrepareSMUserDataGridHeaders());
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    await PrepareGroupStatisticsAsync(true);
                    break;
                // Widget types take their title from GraphContext and load through
                // CustomWidgetReport instead of the column setup used by the other cases.
                case ReportItemType.BasicLevel:
                case ReportItemType.UserActivityWidget:
                    Title = GraphContext.Name;
                    DateFilterVisibility = Visibility.Collapsed;
                    await CustomWidgetReport();
                    break;
                // Any other type gets the same column order, headers and grouping as
                // GroupStatistics.
                default:
                    Title = EnumHelper.GetEnumDescription(ReportItemType);
                    DataGridColumnOrders = new List<DataGridHeader>
                    {
                        new DataGridHeader {Name = "Group Name", ColumnIndex = 0},
                        new DataGridHeader {Name = "Primary Admin", ColumnIndex = 1},
                        new DataGridHeader {Name = "Users Count", ColumnIndex = 2},
                        new DataGridHeader {Name = "Site Collection Url", ColumnIndex = 3}
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.PrepareSMUserDataGridHeaders());
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    await PrepareGroupStatisticsAsync(true);
                    break;
            }
        }


        /// <summary>
        /// canApplyGroupBy chooses between grouping by site collection URL (true) and sorting by
        /// descending user count (false). Nothing is fetched unless IsViewAll is set. IsBusy is
        /// cleared in finally even when a call throws, and exceptions are logged rather than
        /// rethrown.
        /// </summary>
        public async Task PrepareGroupStatisticsAsync(bool canApplyGroupBy)
        {
            try
            {
                IsBusy = true;
             
                // The date range and view filters must be on AuditFilter before the fetch below,
                // which reads it.
                FillAuditFilterDate();
                PrepareViewFilters();
                if (IsViewAll)
                {
                    // The view-all fetch passes a limit of 0, while the widget path keeps whatever
                    // limit AuditFilter already has.
                    AuditFilter.Limit = 0;
                    _rawGroupStatistics = await UserAnalytics.GetGroupStatistics(Connection, SMResources, AuditFilter);
                    if (_rawGroupStatistics != null)
                    {
                        // GetDefaultView wraps the cached list, so grouping and sorting change
                        // only the view and leave _rawGroupStatistics in its fetched order.
                        Items = CollectionViewSource.GetDefaultView(_rawGroupStatistics);
                        if (canApplyGroupBy)
                            Items.GroupDescriptions.Add(new PropertyGroupDescription("Group.SiteCollectionUrl"));
                        else
                        {
                            // Sorting on the nested path Group.Users.Count puts the largest group
                            // first; for example, counts 3, 12, 7 display as 12, 7, 3.
                            Items.SortDescriptions.Add(new SortDescription("Group.Users.Count",ListSortDirection.Descending));
                        }
                    }

                    // N0 with en-US gives comma thousands separators and no decimals on any
                    // machine culture; for example, 12345 becomes 12,345.
                    TotalCount = _rawGroupStatistics.Count.ToString("N0", new CultureInfo("en-US"));
                    HasItems = _rawGroupStatistics.Count > 0;
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Resolves UserAnalytics only when it is still null. It then sets up widget columns and
        /// filters, fetches with the current AuditFilter, and passes the rows to
        /// InitCustomWidgetItems before caching them.
        /// </summary>
        async Task CustomWidgetReport()
        {
            if (UserAnalytics == null)
                UserAnalytics = GoverananceConfig.GetInstance<IUserAnalytics>();

            try
            {
                IsBusy = true;
                InitCustomWidgetColumnsAndFilters();
                var items = await UserAnalytics.GetGroupStatistics(Connection, SMResources, AuditFilter);
                // The rows are cached only after InitCustomWidgetItems returns, so if it throws,
                // _rawGroupStatistics keeps the previous result.
                InitCustomWidgetItems(items, true);
                _rawGroupStatistics = items;
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Turns ViewFilterText into a filter on Site Collection Url, or on Group Name for the
        /// highest-users report. It adds the filter to AuditFilter for the query and to ViewFilters
        /// for display.
        /// </summary>
        private void PrepareViewFilters()
        {
            if (!string.IsNullOrEmpty(ViewFilterText))
            {
                string fieldName = "Site Collection Url";
                switch (ReportItemType)
                {
                    case ReportItemType.GroupStatisticsWithHighestUsers:
                        fieldName = "Group Name";
                        break;
                }

                var customFilter = CreateCustomValueFilter(fieldName, ViewFilterText);
                AuditFilter.ViewFilters.Add(customFilter);
                ViewFilters.Add(PrepareGovernanceViewFilter(customFilter));
                // Clearing the text makes the filter one-shot: a later call sees empty text and
                // adds nothing, so the same filter is not appended twice.
                ViewFilterText = string.Empty;
                IsFilterApplied = true;
            }
        }


        /// <summary>
        /// Leaves search mode: sets GridSettings.PageIndex from _tempPageIndex, waits 600 ms, then
        /// rebuilds the view from the full cached list. Because it is async void, callers cannot
        /// await it.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            if (_rawGroupStatistics != null)
            {
                Items = CollectionViewSource.GetDefaultView(_rawGroupStatistics);
                switch (ReportItemType)
                {
                    // GetDefaultView returns the same view for the same list, so it may still hold
                    // the earlier group description; clearing first avoids a second grouping
                    // level. Only GroupStatistics gets its grouping back.
                    case ReportItemType.GroupStatistics:
                        Items.GroupDescriptions.Clear();
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("Group.SiteCollectionUrl"));
                        break;
                }

                HasItems = _rawGroupStatistics.Count > 0;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Runs only on Enter with non-blank SearchText. It filters the cached list on a worker
        /// thread and keeps a row if any visible column's text contains SearchText, ignoring case.
        /// </summary>
        public async void SearchData(System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return && !string.IsNullOrWhiteSpace(SearchText))
                {
                    // Each clause checks IsColumAvailable first, so hidden columns never match.
                    // Users Count matches on digits, so searching 2 matches counts 2, 12 and 25.
                    // HasHighestPrivileges and HasExtenalUsers are compared through bool.ToString,
                    // which yields True or False, while the other flags go through
                    // BooleanToYesNoText.
                    var spO365TenantSites = await Task.Run(() =>
                        new List<GroupStatistics>(_rawGroupStatistics.Where(item =>
                            IsColumAvailable("Group Name") && item.Group.Name.Contains(SearchText,
                                StringComparison.InvariantCultureIgnoreCase) ||
                            IsColumAvailable("Primary Admin") && !string.IsNullOrEmpty(item.Group.Owner?.Name) &&
                            item.Group.Owner.Name.Contains(SearchText,
                                StringComparison.InvariantCultureIgnoreCase) ||
                            IsColumAvailable("Users Count") && item.Group.Users != null &&
                            item.Group.Users.Count.ToString().Contains(SearchText,
                                StringComparison.InvariantCultureIgnoreCase) ||
                            IsColumAvailable("Description") && !string.IsNullOrEmpty(item.Group?.Description) &&
                            item.Group.Description.Contains(SearchText,
                                StringComparison.InvariantCultureIgnoreCase) ||
                            IsColumAvailable("Allow Members Edit Membership") && item.Group != null &&
                            BooleanToYesNoText(item.Group.AllowMembersEditMembership).Contains(SearchText,
                                StringComparison.InvariantCultureIgnoreCase) ||
                            IsColumAvailable("Only Allow Members View Membership") && item.Group != null &&
                            BooleanToYesNoText(item.Group.OnlyAllowMembersViewMembership).Contains(SearchText,
                                StringComparison.InvariantCultureIgnoreCase) ||
                            IsColumAvailable("Has Highest Privileges") &&
                            item.HasHighestPrivileges.ToString().Contains(SearchText,
                                StringComparison.InvariantCultureIgnoreCase) ||
                            IsColumAvailable("Contains External Users") &&
                            item.HasExtenalUsers.ToString().Contains(SearchText,
                                StringComparison.InvariantCultureIgnoreCase) ||
                            IsColumAvailable("Is Owner Orphan") &&
                            BooleanToYesNoText(item.IsOwnerDeadUser).Contains(SearchText,
                                StringComparison.InvariantCultureIgnoreCase) ||
                            (IsColumAvailable("Site Name") && !string.IsNullOrEmpty(item.SiteName) &&
                             item.SiteName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                            IsColumAvailable("Site Collection Url") &&
                            !string.IsNullOrEmpty(item.Group?.SiteCollectionUrl) &&
                            item.Group.SiteCollectionUrl.Contains(SearchText,
                                StringComparison.InvariantCultureIgnoreCase))));

                    // A new list gets its own default view, so grouping is added fresh and
                    // _rawGroupStatistics stays intact for CloseSearch.
                    Items = CollectionViewSource.GetDefaultView(spO365TenantSites);
                    switch (ReportItemType)
                    {
                        case ReportItemType.GroupStatistics:
                            Items.GroupDescriptions.Clear();
                            Items.GroupDescriptions.Add(new PropertyGroupDescription("Group.SiteCollectionUrl"));
                            break;
                    }

                    HasItems = spO365TenantSites.Count > 0;
                }
            }
            catch (Exception exception)
            {
                GoverananceConfig.Logger.LogException(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Drops any active search, then rebuilds: view-all instances rerun GenerateControlsAsync,
        /// and others redo the chart card through GenerateChartControl.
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
                else await GenerateControlsAsync();
            }
            else
                GenerateChartControl(ReportItemType);
        }

        #region Actions

        /// <summary>
        /// Does nothing while IsLoadedManually is set; otherwise it refreshes AuditFilter's dates
        /// before GenerateChartControl, so the new range is used.
        /// </summary>
        public void DateFilterChanged()
        {
            if (!IsLoadedManually)
            {
                FillAuditFilterDate();
                GenerateChartControl(ReportItemType);
            }
        }

        /// <summary>
        /// Publishes a view-all message for the highest-users chart type through the base class.
        /// </summary>
        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.GroupStatisticsWithHighestUsers);
        }


        /// <summary>
        /// Replaces AuditFilter with the caller's filter and fetches through a separately resolved
        /// IUserAnalytics, which is disposed after the fetch. It then calls ExportReport; the fetch
        /// must finish first because ExportReportToExcel in this class writes _rawGroupStatistics.
        /// </summary>
        public override async Task StartExportingGraphData(AuditFilter auditFilter, string title)
        {
            try
            {
                GoverananceConfig.Logger.LogInfoMessage("[StartExportingGraphData]:Started");
                IsBusy = true;
                AuditFilter = auditFilter;
                using (IUserAnalytics userAnalytics = GoverananceConfig.GetInstance<IUserAnalytics>())
                {
                     _rawGroupStatistics = await userAnalytics.GetGroupStatistics(Connection, SMResources, AuditFilter);
                }
                await ExportReport(title);
            }
            catch (Exception exception)
            {
                GoverananceConfig.Logger.LogException(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Writes the cached rows to the path from GetExcelPath on a worker thread and also passes
        /// typeof(SMGroup). The generator is disposed only after the awaited write ends, and errors
        /// are logged rather than rethrown.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (ExcelGenerator excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() =>
                        excelGenerator.CreateExcelDocumentWithAttributes<GroupStatistics>(_rawGroupStatistics,
                            GetExcelPath(fileName), typeof(SMGroup)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }

        #endregion
    }
}
