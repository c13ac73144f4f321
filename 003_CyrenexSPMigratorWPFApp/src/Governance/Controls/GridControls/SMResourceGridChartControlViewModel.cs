/*
 * Backs a governance report grid whose rows are site resources chosen by the report type.
 * GenerateChartControl, used for the small card, picks a loader by ReportItemType and starts it
 * with Task.Run. GenerateControlsAsync does the same in view-all mode, but only for the
 * no-document-activity report. Each loader sets the busy flag, fills the audit filter dates,
 * awaits an analytics query, keeps the resources in _smResources and shows them as SMResourceItem
 * rows through a default collection view. Search, closing the search and Excel export all read
 * _smResources afterwards, so a loader must have finished before they see data.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;
using NormeZo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    public class SMResourceGridChartControlViewModel : GridControlBase
    {
        #region Property

        /// <summary>
        /// Holds the last resources a loader produced, without their counts. Search filters it,
        /// CloseSearch rebuilds rows from it and export writes it. It stays null until a loader
        /// returns a result.
        /// </summary>
        List<SMResource> _smResources;

        public Visibility AuditDataGridVisibility
        {
            get
            {
                return auditDataGridVisibility;
            }
            set
            {
                auditDataGridVisibility = value;
                NotifyOfPropertyChange(() => AuditDataGridVisibility);
            }
        }
        /// <summary>
        /// Starts collapsed, and both generation methods collapse it again on every run.
        /// </summary>
        private Visibility auditDataGridVisibility = Visibility.Collapsed;
        #endregion

        #region Constructor

        /// <summary>
        /// Only isViewAll is kept here. It chooses view-all behaviour: GenerateControlsAsync on
        /// refresh, Enter-key search and CurrentItemsPerPage rows per page. When false, the code
        /// uses chart generation and five rows per page.
        /// </summary>
        public SMResourceGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewAll = false, bool showCard = false) : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        #endregion

        #region Public

        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            AuditDataGridVisibility = Visibility.Collapsed;
            // ReportItemType.SitesHaveStorage and any value not listed leave Title and Items as
            // they were. The loaders are async void, so Task.Run takes them as an Action, and its
            // task ends at the loader's first pending await, not when the rows arrive.
            switch (reportItemType)
            {
                case ReportItemType.FrequentlyVisitedSite:
                    Title = "Top sites with highest activities";
                    Task.Run(PrepareSiteWithActivities);
                    break;
                case ReportItemType.SitesWithHighestSecurityActivities:
                    // IsListResources only changes the title; the same loader and column names are
                    // used for lists and sites.
                    Title = IsListResources ? "Top lists with highest security activities" : "Top sites with highest security activities";
                    Task.Run(PrepareSitesWithHighestSecurityActivities);
                    break;
                case ReportItemType.SitesHaveStorage:
                    break;
                case ReportItemType.SiteWithNoDocumentActivates:
                    Title = "Sites with no document activities";
                    Task.Run(PrepareSitesWithNoDocumentActivates);
                    break;

            }
        }

        public override async Task GenerateControlsAsync()
        {
            AuditDataGridVisibility = Visibility.Collapsed;
            switch (ReportItemType)
            {
                case ReportItemType.SiteWithNoDocumentActivates:
                    Title = "Sites with no document activities";
                    await Task.Run(PrepareSitesWithNoDocumentActivates);
                    break;
            }

        }

        public async void PrepareSiteWithActivities()
        {
            try
            {
                IsBusy = true;
                SelectedColumnNames = new List<string> { "Top Sites", "Activities Count" };
                // Must run before the query, because AuditFilter is passed to the analytics call
                // and carries the dates filled here.
                FillAuditFilterDate();
                var popularUsers = await SiteAnalytics.GetTopSitesWithActivities(SMResources, AuditFilter);
                HasItems = popularUsers.Count > 0;
                if (popularUsers != null)
                {
                    // Only the resources are kept for search and export; the activity counts live
                    // only in the displayed rows.
                    _smResources = popularUsers.Select(s => s.Property).ToList();
                    // The loader runs on a thread-pool thread when started by Task.Run, so the
                    // view is built on the UI thread through the dispatcher. Each result pair
                    // becomes one row, for example a site with 42 activities becomes an item with
                    // Count 42.
                    Application.Current.Dispatcher.Invoke(() => { Items = CollectionViewSource.GetDefaultView(popularUsers.Select(s => new SMResourceItem { SMResource = s.Property, Count = s.Count })); });
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; an exception leaving an async void
                // method would otherwise go unobserved by any caller.
                GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                // Runs on success and on failure, so the busy indicator never stays on after a
                // query throws.
                IsBusy = false;
            }
        }

        public async void PrepareSitesWithHighestSecurityActivities()
        {
            try
            {
                IsBusy = true;
                SelectedColumnNames = new List<string> { "Top Sites", "Activities Count" };
                FillAuditFilterDate();
                var users = await SecurityAnalytics.GetTopSPObjectsWithHighestActivities(SMResources, AuditFilter);
                HasItems = users.ActivityCounts.Count > 0;
                if (users != null)
                {
                    // The query returns an object whose ActivityCounts list pairs each resource
                    // with its count; the rest of that object is not used here.
                    _smResources = users.ActivityCounts.Select(s => s.Property).ToList();
                    Items = CollectionViewSource.GetDefaultView(users.ActivityCounts.Select(s => new SMResourceItem { SMResource = s.Property, Count = s.Count }));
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

        public async void PrepareSitesWithNoDocumentActivates()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                // Column headers come from the shared helper. This report also hides the date
                // filter, unlike the two activity reports.
                DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetSitesWithActivitiesColumns());
               
                SelectedColumnNames = new List<string> { "Site Name", "Url" };
                DateFilterVisibility = Visibility.Collapsed;
                var smResources = await DocumentsAnalytics.GetTopSitesWithoutDocumentActivities(SMResources, AuditFilter);
                HasItems = smResources.Count > 0;
                if (smResources != null)
                {
                    // The whole list is kept, and rows carry no Count because this report lists
                    // sites with no activity at all.
                    _smResources = smResources;
                    Items = CollectionViewSource.GetDefaultView(smResources.Select(s => new SMResourceItem { SMResource = s }));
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
        /// Clears the search and restores the page index saved in _tempPageIndex. After a 600 ms
        /// pause it rebuilds rows from _smResources, but only for the no-document report; other
        /// report types keep whatever Items currently hold.
        /// </summary>
        public async void  CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            switch (ReportItemType)
            {
               
                case ReportItemType.SiteWithNoDocumentActivates:
                    if (_smResources != null)
                        Items = CollectionViewSource.GetDefaultView(_smResources.Select(s => new SMResourceItem { SMResource = s }));
                    break;
                
            }
            IsBusy=false;
        }

        /// <summary>
        /// Acts only in view-all mode, when Enter is pressed with non-blank text. Matching is
        /// case-insensitive on each value's string form, so searching "12" finds a site whose
        /// StorageUsage is 1200. Each field is tested only when IsColumAvailable returns true for
        /// its header.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    if (e.Key == Key.Return && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        switch (ReportItemType)
                        {
                            case ReportItemType.SiteWithNoDocumentActivates:
                                // The filter runs on the thread pool, and Items is assigned after
                                // the await on the captured context. Cast throws
                                // InvalidCastException if any stored resource is not an
                                // SPO365TenantSite, which the catch below logs.
                                var spO365TenantSite = await Task.Run(() => new List<SMResource>(
                                    _smResources.Cast<SPO365TenantSite>().Where(item =>
                                        (IsColumAvailable("Site Url") && item.SiteUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                        || (IsColumAvailable("Site") && item.Title.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                        || (IsColumAvailable("Template") && item.Template.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                        || (IsColumAvailable("Primary Admin") && item.Owner.Name.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                        || (IsColumAvailable("Last Modified") && item.LastContentModifiedDate.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                        || (IsColumAvailable("Storage Used") && item.StorageUsage.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                        || (IsColumAvailable("Date Created") && item.TimeCreated.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                        || (IsColumAvailable("Created by") && !string.IsNullOrEmpty(item.CreatedBy?.Name) && item.CreatedBy.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                        || (IsColumAvailable("Site Id") && item.SiteId.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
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
                                        || (IsColumAvailable("External Sharing") && item.ExternalSharing.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                        || (IsColumAvailable("Description") && item.Description.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                    )));
                                // Only the displayed rows are replaced; _smResources keeps the
                                // full list, so CloseSearch can restore it and export still writes
                                // everything.
                                Items = CollectionViewSource.GetDefaultView(
                                    spO365TenantSite.Select(s => new SMResourceItem { SMResource = s }));
                                break;
                        }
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
        /// An active search is cleared first, so the regenerated rows are not filtered. The call is
        /// then routed to the view-all or chart path to match the mode.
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
            {
                await Task.Run(() => GenerateChartControl(ReportItemType));
            }
        }

        /// <summary>
        /// Shows one page of the given list; a null list is ignored. All updates run in a
        /// dispatcher BeginInvoke that is awaited. For example, 23 items with 10 per page give
        /// ceil(2.3) = 3 pages, and page 3 shows Skip(20).Take(10), the last 3 items; in card mode
        /// the same items give 5 pages of 5.
        /// </summary>
        public async void RefreshReports(List<SMResource> gridItems, bool isRefresh = false)
        {
            try
            {
                if (gridItems != null)
                {
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        IsBusy = true;
                        TotalItems = GridSettings.TotalRecords = gridItems.Count;
                        GridSettings.ItemsPerPage = IsViewAll ? CurrentItemsPerPage : 5;
                        GridSettings.TotalPages = (int)Math.Ceiling((float)GridSettings.TotalRecords / GridSettings.ItemsPerPage);
                        // TotalPages still holds the old page count here because it is updated
                        // only further down. A change in page count, or a forced refresh,
                        // therefore sends the view back to page 1.
                        if (isRefresh || TotalPages != GridSettings.TotalPages) GridSettings.PageIndex = 1;
                        Items = CollectionViewSource.GetDefaultView(gridItems.Skip((GridSettings.PageIndex - 1) * GridSettings.ItemsPerPage)
                                                     .Take(GridSettings.ItemsPerPage));
                        TotalPages = GridSettings.TotalPages;
                        // With no records there are zero pages, so the page index shown is 0
                        // instead of 1.
                        CurrentPageIndex = TotalPages == 0 ? 0 : GridSettings.PageIndex;
                        HasItems = gridItems.Any();
                        IsBusy = false;
                    }));
                }
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex, "");
            }
        }

        public void DateFilterChanged()
        {
            // Regenerates only when IsLoadedManually is false; otherwise a date change leaves the
            // rows as they are.
            if (!IsLoadedManually)
                GenerateChartControl(ReportItemType);
        }

        public void ViewAll()
        {
            // Publishes a view-all request tagged SmResourceGridChart, so handlers can tell which
            // kind of grid asked for the full view.
            PublishViewAllMessage(ChartControlType.SmResourceGridChart);
        }

        #endregion

        #region Helper-Methods

        public async override Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (var excelGenerator = new ExcelGenerator())
                {
                    // Writes _smResources, meaning every loaded resource without paging or search
                    // filtering, to the path built by GetExcelPath. Any failure is logged, not
                    // rethrown.
                    await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes(_smResources, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e, "");
            }
        }

        #endregion
    }
}
