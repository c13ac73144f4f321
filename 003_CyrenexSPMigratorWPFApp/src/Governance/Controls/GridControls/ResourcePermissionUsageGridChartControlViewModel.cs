/*
 * Builds the grid report of permission usage, either for sites or for lists and libraries with
 * unique permissions. GenerateControlsAsync chooses a loader from ReportItemType. Each loader
 * either fetches rows from SecurityAnalytics into _rawResourcePermissionUsages or, when a view
 * filter has a column chosen, filters that cached list through FetchFilterItems and GetFilterItem.
 * It then binds the result as a sorted collection view on the UI dispatcher. Search, close-search
 * and Excel export all read the same cached list, so they depend on an earlier fetch.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    public class ResourcePermissionUsageGridChartControlViewModel : GridControlBase
    {
        #region "Properties"

        /// <summary>
        /// Rows from the last unfiltered fetch. It stays null until a loader fetches, and the
        /// filter, search, close-search and export paths read it without fetching.
        /// </summary>
        private List<ResourcePermissionUsage> _rawResourcePermissionUsages;

        #endregion

        #region "Constructor"

        public ResourcePermissionUsageGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule,
            List<SMResource> smResources, Connection connection, bool isViewAll = false)
            : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            // IsViewAll decides whether the list loader and SearchData do any work, and whether
            // RefreshReport reloads the grid or only resets the title.
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Title and card button text are set together for the three handled report types; for any
        /// other type they keep their current values.
        /// </summary>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.SHAREPOint_SITE_WITH_UNIQUE_PERMISSION:
                    Title = CardButtonContent = "Sites with unique permissions";
                    break;
                case ReportItemType.LIST_LIB_WITH_UNIQUE_PERMISSION:
                    Title = CardButtonContent = "List & Libraries with unique permissions";
                    break;

                case ReportItemType.EXTERNAL_USER_PERMISSION:
                    Title = CardButtonContent = "External user permission";
                    break;
                
            }
        }

        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.SHAREPOint_SITE_WITH_UNIQUE_PERMISSION:
                    // The date filter is hidden for these reports; only the site fetch passes
                    // AuditFilter to SecurityAnalytics.
                    DateFilterVisibility = Visibility.Collapsed;
                    PrepareDatagridColumns(true);
                    await PrepareSitePermissionUsagesAsync();
                    break;

                case ReportItemType.LIST_LIB_WITH_UNIQUE_PERMISSION:
                    DateFilterVisibility = Visibility.Collapsed;
                    await PrepareListLibWithUniquePermissionsAsync();
                    break;

           }
        }

        #endregion

        #region "Prepare data grid columns and un bind property"

        private async Task PrepareSitePermissionUsagesAsync()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                AuditFilter.Limit = 0;
                PrepareDatagridColumns(true);
                SelectedColumnNames = [.. GetSelectedColumnNames()];
                var resources = new List<ResourcePermissionUsage>();
                // A filter counts as active only when the first view filter has a selected column.
                // In that case rows are filtered locally from the cache with no new fetch;
                // otherwise the cache is refilled from SecurityAnalytics.
                if (AuditFilter?.ViewFilters?.Count > 0 && AuditFilter.ViewFilters.FirstOrDefault().SelectedColumn != null)
                {
                    resources = [.. _rawResourcePermissionUsages.Where(s => FetchFilterItems(s, true)).ToList()];
                }
                else
                {
                    _rawResourcePermissionUsages = await SecurityAnalytics.GetSitePermissionUsages(Connection, SMResources, AuditFilter);
                    resources = _rawResourcePermissionUsages;
                }

                if (resources != null)
                {
                    // Items is a WPF collection view, so it is created and sorted on the UI
                    // thread. Awaiting the dispatcher operation keeps TotalCount and HasItems from
                    // being set until the view exists.
                    await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        SelectedColumnNames = [.. GetSelectedColumnNames()];
                        Items = CollectionViewSource.GetDefaultView(resources);

                        // The sort uses the nested property path Resource.WebTitle on each row.
                        Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Resource.WebTitle", System.ComponentModel.ListSortDirection.Ascending));
                    }));
                }
                // The count reflects the whole cache, not the filtered rows; for example, 1234
                // cached rows show as "1,234" under the en-US N0 format.
                TotalCount = _rawResourcePermissionUsages.Count.ToString("N0", new CultureInfo("en-US"));
                HasItems = _rawResourcePermissionUsages.Count > 0;
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; the finally block still clears IsBusy.
                GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task PrepareListLibWithUniquePermissionsAsync()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                AuditFilter.Limit = 0;
                PrepareDatagridColumns(true);
                // When IsViewAll is false, only the busy flag, date fill and columns are touched,
                // and no rows are loaded.
                if (IsViewAll)
                {
                    SelectedColumnNames = [.. GetSelectedColumnNames()];
                    List<ResourcePermissionUsage> resources = new();
                    if (AuditFilter?.ViewFilters?.Count > 0 && AuditFilter.ViewFilters.FirstOrDefault().SelectedColumn != null)
                    {
                        resources = [.. _rawResourcePermissionUsages.Where(s => FetchFilterItems(s, false)).ToList()];
                    }
                    else
                    {
                        // Unlike the site fetch, the list fetch is not given AuditFilter.
                        _rawResourcePermissionUsages = await SecurityAnalytics.GetListPermissionUsages(Connection, SMResources);
                        resources = _rawResourcePermissionUsages;
                    }

                    if (resources != null)
                    {
                        await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            SelectedColumnNames = [.. GetSelectedColumnNames()];
                            Items = CollectionViewSource.GetDefaultView(resources);
                            // Rows are ordered by unique-permission list count, and libraries
                            // break ties.
                            Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("UniquePermissionLists", System.ComponentModel.ListSortDirection.Ascending));
                            Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("UniquePermissionLibraries", System.ComponentModel.ListSortDirection.Ascending));
                        }));                       
                    }

                    TotalCount = _rawResourcePermissionUsages.Count.ToString("N0", new CultureInfo("en-US"));
                    HasItems = _rawResourcePermissionUsages.Count > 0;

                }
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Walks the view filters in order. The first filter that yields a non-null value for a
        /// Text column with a handled operator returns the result, and later filters are not
        /// consulted. If no filter decides, the row is excluded. For example, value "12" with
        /// CustomValue "10" and GreaterThan returns true.
        /// </summary>
        private bool FetchFilterItems(ResourcePermissionUsage resourcePermissionUsage, bool isSite)
        {
            foreach (var item in AuditFilter.ViewFilters)
            {
                object value = null;
                value = GetFilterItem(resourcePermissionUsage, item, value, isSite);

                int valueSplitted = 0;
                int rightOperatorValue = 0;
                if (value != null)
                {
                    string filterValue = value.ToString();
                    // A failed parse leaves the number at 0, so the value "abc" compared LessThan
                    // "5" becomes 0 < 5 and returns true.
                    _ = int.TryParse(filterValue, out valueSplitted);
                    _ = int.TryParse(item.CustomValue, out rightOperatorValue);
                    switch (item.SelectedColumn.ControlType)
                    {
                        case SGFieldType.Text:
                            switch (item.FilterOperator)
                            {
                                case FilterOperator.EqualsTo:
                                    // Equals and Contains compare ordinally and are
                                    // case-sensitive.
                                    return filterValue.Equals(item.CustomValue);
                                case FilterOperator.NotEqualsTo:
                                    return !filterValue.Equals(item.CustomValue);
                                case FilterOperator.GreaterThan:
                                    return valueSplitted > rightOperatorValue;
                                case FilterOperator.GreaterThanOrEqualsTo:
                                    return valueSplitted >= rightOperatorValue;
                                case FilterOperator.LessThan:
                                    return valueSplitted < rightOperatorValue;
                                case FilterOperator.LessThanOrEqualsTo:
                                    return valueSplitted <= rightOperatorValue;
                                case FilterOperator.IsNull:
                                    // The value is already non-null here, so IsNull holds only
                                    // when its text is empty.
                                    return string.IsNullOrEmpty(filterValue);
                                case FilterOperator.IsNotNull:
                                    return !string.IsNullOrEmpty(filterValue);
                                case FilterOperator.BeginsWith:
                                    return filterValue.StartsWith(item.CustomValue);
                                case FilterOperator.Contains:
                                    return filterValue.Contains(item.CustomValue);
                            }
                            // Non-Text columns and unhandled operators fall through to the next
                            // filter.
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a column's display name to a row property. An unknown name returns the incoming
        /// value unchanged, which is null from the caller. Resource is cast with as, so a resource
        /// of another type gives a null cast, and reading its property throws into the loader's
        /// catch block.
        /// </summary>
        private static object GetFilterItem(ResourcePermissionUsage resourcePermissionUsage, ViewFilter item, object value, bool isSite)
        {
            if (isSite)
            {
                // Site columns read from SPWebProperties; the permission counts come from the
                // usage row itself.
                var permissionSite = resourcePermissionUsage.Resource as SPWebProperties;
                switch (item.SelectedColumn.Name)
                {
                    case "Site Name":
                        value = permissionSite.Title;
                        break;
                    case "Site Url":
                        value = permissionSite.SiteUrl;
                        break;
                    case "Last Activity":
                        value = permissionSite.WebTitle;
                        break;
                    case "Description":
                        value = permissionSite.Description;
                        break;
                    case "Permissions given through Groups":
                        value = resourcePermissionUsage.PermissionThroughGroups;
                        break;
                    case "Direct Permissions":
                        value = resourcePermissionUsage.DirectPermission;
                        break;
                    case "Unique Permission Libraries":
                        value = resourcePermissionUsage.UniquePermissionLibraries;
                        break;
                    case "Unique Permission Lists":
                        value = resourcePermissionUsage.UniquePermissionLists;
                        break;
                  
                }             

                return value;
            }
            else
            {
                // List columns read from SPListProperties. Numeric and date values are boxed, and
                // FetchFilterItems later compares them through ToString.
                var permissionList = resourcePermissionUsage.Resource as SPListProperties;
                switch (item.SelectedColumn.Name)
                {
                    case "List Title":
                        value = permissionList.ListTitle;
                        break;
                    case "List Url":
                        value = permissionList.ListUrl;
                        break;
                    case "Web Title":
                        value = permissionList.WebTitle;
                        break;
                    case "Site Url":
                        value = permissionList.SiteUrl;
                        break;
                    case "Last Modified":
                        value = permissionList.LastModified;
                        break;
                    case "List Template":
                        value = permissionList.BaseTemplate;
                        break;
                    case "Description":
                        value = permissionList.Description;
                        break;
                    case "Total Size":
                        value = permissionList.TotalSize;
                        break;
                    case "Direct Permissions":
                        value = resourcePermissionUsage.DirectPermission;
                        break;
                    case "Permissions given through Groups":
                        value = resourcePermissionUsage.PermissionThroughGroups;
                        break;

                }
                return value;
            }
        }

        /// <summary>
        /// Only refreshes the audit filter dates while the busy flag is raised; errors are logged.
        /// </summary>
        private void PrepareExternalUserPermissionReports()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        #region "Public methods"

        /// <summary>
        /// Restores the page index saved in _tempPageIndex and pauses 600 ms with IsBusy raised. It
        /// then rebinds the full cache grouped by UserName. If no fetch has happened, it only
        /// clears the busy flag.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);

            if (_rawResourcePermissionUsages != null)
            {
                Items = CollectionViewSource.GetDefaultView(_rawResourcePermissionUsages);

                Items.GroupDescriptions.Clear();
                Items.GroupDescriptions.Add(new PropertyGroupDescription("UserName"));

                HasItems = _rawResourcePermissionUsages.Count > 0;
            }

            IsBusy = false;
        }


        /// <summary>
        /// Runs only in view-all mode, for Enter with non-blank text. It resets paging to page 1
        /// and filters the cache on a worker thread. A row matches by case-insensitive substring on
        /// Title, SiteUrl or DirectPermission, each checked only when its column is available; for
        /// example, "hr" matches the title "HR Portal".
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    if (e.Key == Key.Enter && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        GridSettings.PageIndex = 1;
                        // The lambda reads SearchText on the worker thread, so the text in use is
                        // whatever it holds when the predicate runs.
                        var resourcePermissions = await Task.Run(() => new List<ResourcePermissionUsage>(_rawResourcePermissionUsages.Where(resource =>
                                (IsColumAvailable("Site Name") && resource.Resource.Title.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                (IsColumAvailable("Site Url") && resource.Resource.SiteUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                (IsColumAvailable("Total Size") && resource.DirectPermission.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)))));

                        Items = CollectionViewSource.GetDefaultView(resourcePermissions);

                        Items.GroupDescriptions.Clear();
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("UserName"));

                        HasItems = resourcePermissions.Count > 0;
                    }
                }
                catch (Exception ex)
                {
                    GoverananceConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// An active search is cleared first, so a refresh never keeps a stale search.
        /// </summary>
        public override async void RefreshReport()
        {
            if (!String.IsNullOrEmpty(SearchText))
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
        /// Skipped when IsLoadedManually is set.
        /// </summary>
        public void DateFilterChanged()
        {
            if (!IsLoadedManually)
                GenerateChartControl(ReportItemType);
        }

        /// <summary>
        /// Publishes a view-all message tagged with this chart type.
        /// </summary>
        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.ResourcePermissionUsageGridChart);
        }

        /// <summary>
        /// Exports the whole cached list rather than the current filtered or searched view, with
        /// SMResource passed as the attribute type. The generator is disposed after the background
        /// write completes, and errors are logged.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using var excelGenerator = new ExcelGenerator();
                await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes(_rawResourcePermissionUsages, GetExcelPath(fileName), typeof(SMResource)));                
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, "");
            }
        }

        #endregion
    }
}
