/*
 * View model for site-level governance reports, shown either as a chart card or, when IsViewAll is
 * true, as a full data grid. GenerateControlsAsync branches on ReportItemType to set the title and
 * column layout, then awaits one of two loaders. Each loader fetches SPSiteProperties rows from
 * SiteAnalytics into _spSiteProperties and wraps them in a sorted or grouped collection view. That
 * field is the state the other members share: search filters it into a separate view, CloseSearch
 * rebinds it, and the Excel export writes it out. Outside view-all mode the loaders fetch nothing;
 * they only fill dates and toggle IsBusy.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Helper;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Converter;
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
    public class SPSiteGridChartControlViewModel : GridControlBase
    {
        /// <summary>
        /// Rows from the last fetch. Each loader and StartExportingGraphData replace the list, and
        /// search, CloseSearch and ExportReportToExcel read it. It stays null until a fetch assigns
        /// it.
        /// </summary>
        List<SPSiteProperties> _spSiteProperties;

        /// <summary>
        /// Constructor for grid instances. isViewAll defaults to false, and the loaders fetch rows
        /// only when it is true.
        /// </summary>
        public SPSiteGridChartControlViewModel(Guid parentId,
            GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType,
            ReportModule reportsModule, List<SMResource> smResources,
            Connection connection, bool isViewAll = false) : base(parentId,
           goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Constructor without a parent id or event aggregator; IsViewAll is not assigned here.
        /// </summary>
        public SPSiteGridChartControlViewModel(
            GovernanceConfigPackage goverananceConfig, ReportItemType reportItemType,
            ReportModule reportsModule, List<SMResource> smResources, Connection connection) : base(goverananceConfig,
               reportItemType, reportsModule, smResources, connection)
        {
        }

        /// <summary>
        /// Generate chart Control
        /// </summary>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            // Only SiteStatistics sets a title here. Any other report type leaves Title and
            // CardButtonContent unchanged.
            switch (reportItemType)
            {
                case ReportItemType.SiteStatistics:
                    // The chained assignment gives the card button and the title the same text.
                    Title = CardButtonContent = "Site statistics";
                    break;
            };
        }

        /// <summary>
        /// Generate Controls for the Grid View
        /// </summary>
        public override async Task GenerateControlsAsync()
        {
            // Each branch sets the title, the column order and the full column set before awaiting
            // its loader. The loader then reads the selected column names and builds view filters
            // against that layout.
            switch (ReportItemType)
            {
                case ReportItemType.TopSitesWithHighestSubsites:
                    Title = "Top sites with highest subsites";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader(){Name="Site Name",ColumnIndex=0 },
                        new DataGridHeader(){Name="Site Url",ColumnIndex=1 },
                        new DataGridHeader(){Name="Direct Sub Webs",ColumnIndex=2 },
                        new DataGridHeader(){Name="Indirect Sub Webs",ColumnIndex=3 },
                        new DataGridHeader(){Name="Depth",ColumnIndex=4 },
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetHighestSubsitesColumns());
                    await PrepareSiteStaticticsAsync();
                    break;
                case ReportItemType.SitesWithHighSize:
                // Both size reports share one title, one layout and one loader. They also share
                // the descending StorageUsage sort in PrepareSiteStaticticsAsync.
                case ReportItemType.SitesWithSizelessThan80PctQuota:
                    DateFilterVisibility = Visibility.Collapsed;
                    Title = "Top site collections by size";
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader(){Name="Site Name",ColumnIndex=0 },
                        new DataGridHeader(){Name="Site Url",ColumnIndex=1 },
                        new DataGridHeader(){Name="Storage Used",ColumnIndex=2 },
                        new DataGridHeader(){Name="Storage",ColumnIndex=3 }
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetSitesWithSizeColumns());
                    await PrepareSiteStaticticsAsync();
                    break;
                // These three activity reports share columns and a loader, and the inner switch
                // only picks the title. Rows are narrowed to active or inactive sites later, in
                // PrepareActiveVsInActiveSiteStaticticsAsync.
                case ReportItemType.SiteActivities:
                case ReportItemType.ActiveSites:
                case ReportItemType.InactiveSites:
                    switch (ReportItemType)
                    {
                        case ReportItemType.SiteActivities:
                            Title = "Active vs Inactive sites by activities";
                            break;
                        case ReportItemType.ActiveSites:
                            Title = "Active sites";
                            break;
                        case ReportItemType.InactiveSites:
                            Title = "Inactive sites";
                            break;
                    }
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader(){Name="Site Name",ColumnIndex=0 },
                        new DataGridHeader(){Name="Site Url",ColumnIndex=1 },
                        new DataGridHeader(){Name="Activity",ColumnIndex=2 },
                        new DataGridHeader(){Name="Is Active",ColumnIndex=3 }
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetActiveInactiveSitesColumns());
                    await PrepareActiveVsInActiveSiteStaticticsAsync();
                    break;
                case ReportItemType.SiteStatistics:
                    Title = "Site statistics";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<DataGridHeader>() {
                            new DataGridHeader(){Name="Site Name",ColumnIndex=0 },
                            new DataGridHeader(){Name="Site Url",ColumnIndex=1 },
                            new DataGridHeader(){Name="Last Modified",ColumnIndex=2 },
                            new DataGridHeader(){Name="Primary Admin",ColumnIndex=3 }
                     };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetSitesStatisticsColumns());
                    await PrepareSiteStaticticsAsync();
                    break;
                // Unlike the SiteStatistics branch, this branch sets no DataGridColumnOrders and
                // leaves DateFilterVisibility as it was.
                default:
                    Title = "Site statistics";
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetSitesStatisticsColumns());
                    await PrepareSiteStaticticsAsync();
                    break;
            }
        }

        /// <summary>
        /// Fetches site statistics for the caller's filter whether or not IsViewAll is set. It uses
        /// its own ISiteAnalytics instance, which is disposed right after the call, then exports.
        /// Errors are logged and not rethrown, and IsBusy is reset in finally.
        /// </summary>
        public override async Task StartExportingGraphData(AuditFilter auditFilter, string title = null)
        {
            try
            {
                GoverananceConfig.Logger.LogInfoMessage("[StartExportingGraphData]:Started");
                IsBusy = true;
                // The caller's filter replaces AuditFilter and stays in place after the export
                // finishes.
                AuditFilter = auditFilter;
                using (ISiteAnalytics siteAnalytics = GoverananceConfig.GetInstance<ISiteAnalytics>())
                {
                    // This overwrites the shared list, so any later search or Excel export works
                    // on these rows.
                    _spSiteProperties = await siteAnalytics.GetSiteStatistics(SMResources, AuditFilter);
                }
                await ExportReport(title);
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
        /// Loader for the statistics, subsite and size reports. In view-all mode it fetches every
        /// matching site, then sets a report-specific sort, the total count and HasItems.
        /// </summary>
        public async Task PrepareSiteStaticticsAsync()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                // Outside view-all mode nothing is fetched, and the grid properties keep their
                // previous values.
                if (IsViewAll)
                {
                    // Limit is set to 0 before every view-all fetch, which overwrites any value
                    // the filter carried.
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    // This must run before the fetch, because it may add a view filter built from
                    // ViewFilterText to AuditFilter.ViewFilters.
                    PrepareViewFilters();
                    _spSiteProperties = await SiteAnalytics.GetSiteStatistics(SMResources, AuditFilter);
                    if (_spSiteProperties != null)
                    {
                        // A new list comes back from each fetch, so GetDefaultView returns a fresh
                        // view. Sort descriptions added below therefore do not pile up across
                        // reloads.
                        Items = CollectionViewSource.GetDefaultView(_spSiteProperties);
                        switch (ReportItemType)
                        {
                            case ReportItemType.SitesWithHighSize:
                            case ReportItemType.SitesWithSizelessThan80PctQuota:
                                // Sort names are SPSiteProperties property names. For example, a
                                // site using 500 of storage is listed before one using 120.
                                Items.SortDescriptions.Add(new SortDescription("StorageUsage", ListSortDirection.Descending));
                                break;
                            case ReportItemType.TopSitesWithHighestSubsites:
                                Items.SortDescriptions.Add(new SortDescription("TotalWebsCount", ListSortDirection.Descending));
                                break;
                            case ReportItemType.SiteStatistics:
                                Items.SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Ascending));
                                break;
                            case ReportItemType.SiteActivities:
                            case ReportItemType.ActiveSites:
                            case ReportItemType.InactiveSites:
                                // An ascending sort on a bool puts false before true, so inactive
                                // sites come first.
                                Items.SortDescriptions.Add(new SortDescription("IsActive", ListSortDirection.Ascending));
                                break;
                        }
                    }
                    // The count is formatted with en-US grouping whatever the UI culture is, so
                    // 12345 shows as "12,345".
                    TotalCount = _spSiteProperties.Count.ToString("N0", new CultureInfo("en-US"));
                    HasItems = _spSiteProperties.Count > 0;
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
        /// Loader for the three activity reports. It fetches active and inactive sites together,
        /// keeps the subset this report asks for, then groups the rows by IsActive and sorts them
        /// by title.
        /// </summary>
        public async Task PrepareActiveVsInActiveSiteStaticticsAsync()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    // The date filter is hidden only in view-all mode for these reports.
                    DateFilterVisibility = Visibility.Collapsed;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    PrepareViewFilters();
                    _spSiteProperties = await SiteAnalytics.GetActiveAndInActiveSites(SMResources, AuditFilter);
                    if (_spSiteProperties != null)
                    {
                        // SiteActivities keeps every row, ActiveSites keeps rows with IsActive
                        // true, and InactiveSites keeps those with it false. FindAll returns a new
                        // list that replaces the field, so search and export see only the filtered
                        // rows.
                        if (ReportItemType == ReportItemType.ActiveSites)
                            _spSiteProperties = _spSiteProperties.FindAll(s => s.IsActive);
                        else if (ReportItemType == ReportItemType.InactiveSites)
                            _spSiteProperties = _spSiteProperties.FindAll(s => !s.IsActive);

                        Items = CollectionViewSource.GetDefaultView(_spSiteProperties);
                        // Each IsActive value passes through ActivInActiveConverter to form the
                        // group key, and rows are sorted by Title within each group.
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("IsActive", new ActivInActiveConverter()));
                        Items.SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Ascending));
                    }
                    TotalCount = _spSiteProperties.Count.ToString("N0", new CultureInfo("en-US"));
                    HasItems = _spSiteProperties.Count > 0;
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
        /// Turns pending ViewFilterText into a ViewFilter on the column chosen by GetSortingColumn.
        /// The filter is added to AuditFilter.ViewFilters, which goes to the fetch, and to
        /// ViewFilters, which is shown in the UI. The text is then cleared so the next load does
        /// not add the same filter again. Empty text adds nothing.
        /// </summary>
        private void PrepareViewFilters()
        {
            if (!string.IsNullOrEmpty(ViewFilterText))
            {
                switch (ReportItemType)
                {
                    // For SiteActivities the typed text is discarded and no filter is applied.
                    case ReportItemType.SiteActivities:
                        ViewFilterText = string.Empty;
                        return;
                }

                // For example, a SitesWithHighSize report filters on "Storage Used". Report types
                // that GetSortingColumn does not list, including SiteStatistics, pass an empty
                // string to GetSelectedColumn.
                var viewFilter = new ViewFilter() { CustomValue = ViewFilterText, SelectedColumn = GetSelectedColumn(GetSortingColumn()) };

                AuditFilter.ViewFilters.Add(viewFilter);
                ViewFilters.Add(PrepareGovernanceViewFilter(viewFilter));
                ViewFilterText = string.Empty;
                IsFilterApplied = true;
            }
        }

        /// <summary>
        /// Maps the report type to the column name a view filter applies to. Any type not listed
        /// returns an empty string.
        /// </summary>
        private string GetSortingColumn()
        {
            switch (ReportItemType)
            {
                case ReportItemType.TopSitesWithHighestSubsites:
                    return "Site Name";
                case ReportItemType.SitesWithHighSize:
                case ReportItemType.SitesWithSizelessThan80PctQuota:
                    return "Storage Used";
                case ReportItemType.SiteWithHighestSharedBookmarks:
                    return "Content Shared with";
                case ReportItemType.SiteActivities:
                case ReportItemType.ActiveSites:
                case ReportItemType.InactiveSites:
                    return "Site Name";
            }
            return string.Empty;
        }

        /// <summary>
        /// async void, so callers cannot await it and its exceptions are not caught here. It
        /// restores the page index held in _tempPageIndex and keeps IsBusy on through a 600 ms
        /// delay. It then rebinds to _spSiteProperties, whose default view is the same object the
        /// loader set up, so that view's sort and grouping still apply.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            Items = CollectionViewSource.GetDefaultView(_spSiteProperties);
            HasItems = _spSiteProperties.Count > 0;
            IsBusy = false;
        }


        /// <summary>
        /// Acts only in view-all mode, and filters only when Enter is pressed with non-blank
        /// SearchText. Other keys still switch IsBusy on and off. Filtering runs on the thread pool
        /// over _spSiteProperties, and the grid rebinds to the result.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    IsBusy = true;
                    if (e.Key == Key.Return && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        // A row matches if any column that passes IsColumAvailable has shown text
                        // containing SearchText, ignoring case. Numbers and dates are matched
                        // through ToString in the current culture, so a StorageUsage of 1024
                        // matches "102". Bool columns compare against BooleanToYesNoText. "Files"
                        // and "Total Files" both test FilesCount.
                        List<SPSiteProperties> spSiteProperties = await Task.Run(() => new List<SPSiteProperties>(_spSiteProperties.Where((item) =>
                        (IsColumAvailable("Site Url") && !string.IsNullOrEmpty(item.SiteUrl) && item.SiteUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                        || (IsColumAvailable("Site") && !string.IsNullOrEmpty(item.WebTitle) && item.WebTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                     || (IsColumAvailable("Site Name") && !string.IsNullOrEmpty(item.Title) && item.Title.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                      || (IsColumAvailable("Template") && !string.IsNullOrEmpty(item.Template) && item.Template.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                      || (IsColumAvailable("Primary Admin") && !string.IsNullOrEmpty(item.Owner?.Name) && item.Owner.Name.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                       || (IsColumAvailable("Storage Used") && item.StorageUsage.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                        || (IsColumAvailable("Storage") && item.Storage.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                         || (IsColumAvailable("Storage Maximum Level") && item.StorageMaximumLevel.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                          || (IsColumAvailable("Storage Percentage Used") && item.StoragePercentageUsed.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                           || (IsColumAvailable("Storage Warning Level") && item.StorageWarningLevel.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                 || (IsColumAvailable("Date Created") && item.TimeCreated.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                  || (IsColumAvailable("Last Modified") && item.LastContentModifiedDate.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                   || (IsColumAvailable("Created by") && !string.IsNullOrEmpty(item.CreatedBy?.Name) && item.CreatedBy.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                    || (IsColumAvailable("Site Id") && item.SiteId.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                    || (IsColumAvailable("Content Shared with") && item.SharingCapability.GetEnumDescription().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                      || (IsColumAvailable("Unique Permissions") && BooleanToYesNoText(item.HasUniqueRoleAssignments).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                       || (IsColumAvailable("External Sharing") && BooleanToYesNoText(item.ExternalSharing).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                        || (IsColumAvailable("Secondary Admin") && !string.IsNullOrEmpty(item.SecondaryContact?.Name) && item.SecondaryContact.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                         || (IsColumAvailable("Total Lists") && item.ListsCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                          || (IsColumAvailable("Total Libraries") && item.LibraryCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                           || (IsColumAvailable("Total Items") && item.ItemsCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                            || (IsColumAvailable("Total Files") && item.FilesCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                             || (IsColumAvailable("Depth") && item.DepthCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                              || (IsColumAvailable("Microsoft 365 Group") && BooleanToYesNoText(item.IsGroupConnected).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                               || (IsColumAvailable("Files Viewed or Edited") && item.FileViewedOrEdited.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                                || (IsColumAvailable("Page Views") && item.PageViews.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                                 || (IsColumAvailable("Page Visits") && item.PagesVisited.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                         || (IsColumAvailable("Files") && item.FilesCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                         || (IsColumAvailable("Description") && !string.IsNullOrEmpty(item.Description) && item.Description.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)))))
                        ;
                        // The results are a new list and so get a fresh default view. The sort and
                        // group descriptions the loaders added do not apply to search results.
                        Items = CollectionViewSource.GetDefaultView(spSiteProperties);
                        HasItems = spSiteProperties.Count > 0;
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
        /// Clears any active search, then reloads the grid in view-all mode or regenerates the
        /// chart card otherwise. SearchText is set to null before the view-all check, so the reload
        /// goes through GenerateControlsAsync with a full fetch and any pending view filters.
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
                    return;
                }
                await GenerateControlsAsync();
            }
            else
                GenerateChartControl(ReportItemType);
        }

        /// <summary>
        /// Date changes are ignored while IsLoadedManually is true. Otherwise the chart card is
        /// regenerated.
        /// </summary>
        public void DateFilterChanged()
        {
            if (!IsLoadedManually)
                GenerateChartControl(ReportItemType);
        }

        /// <summary>
        /// Publishes the view-all message through the base class, tagged with this control's chart
        /// type.
        /// </summary>
        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.SiteGridChart);
        }

        /// <summary>
        /// Casts every row to SPO365TenantSite and builds the workbook on the thread pool at the
        /// path given by GetExcelPath. The generator is disposed when the build ends. A failed
        /// cast, like any other error, is logged and not rethrown.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (ExcelGenerator excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes(
                                    new List<SPO365TenantSite>(_spSiteProperties.Cast<SPO365TenantSite>()), GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e, "");
            }
        }
    }
}
