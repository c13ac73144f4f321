/*
 * Builds the popular site pages and popular documents reports, either as a short summary or as a
 * full "view all" grid. GenerateChartControl and GenerateControlsAsync pick the report by
 * ReportItemType and start the matching prepare method on a background task. That method fetches
 * the data through DocumentsAnalytics, binds it as the Items view and, in view-all mode, keeps the
 * full list in _documentAnalytics and groups it by web title. Search, CloseSearch and
 * ExportReportToExcel all work on that stored list, so they depend on a view-all load having run
 * first.
 */
#region

using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;

#endregion

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    public partial class DocumentAnalyticsGridChartControlView
    {
        public DocumentAnalyticsGridChartControlView()
        {
            InitializeComponent();
        }
    }

    public class DocumentAnalyticsGridChartControlViewModel : GridControlBase
    {
        private List<DocumentAnalytics> _documentAnalytics;

        /// <summary>
        /// Only stores the view-all flag here; every other argument goes to the base class.
        /// </summary>
        public DocumentAnalyticsGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewall = false)
            : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewall;
        }

        #region Common Methods
        /// <summary>
        /// Summary path: it sets the title and starts loading without waiting. Report types other
        /// than these two are ignored.
        /// </summary>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.PopularSitePagesAndViewers:
                    Title = "Popular site pages and unique viewers";
                    Task.Run(() => PreparePopularSitePagesAndUniqueViewers());
                    break;
                case ReportItemType.PopularDocumentsAndViewers:
                    Title = "Popular documents and unique viewers";
                    Task.Run(() => PreparePopularDocumentsAndUniqueViewers());
                    break;
            }
        }

        /// <summary>
        /// Sets IsBusy for the whole load and clears it in finally, so the busy state ends even
        /// when the fetch throws.
        /// </summary>
        public async void PreparePopularSitePagesAndUniqueViewers()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                // View-all sets the limit to 0, uses the user's chosen columns and applies any
                // pending web title filter before the query runs. The summary keeps whatever limit
                // the filter holds and shows four fixed columns.
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    PrepareViewFilters();
                }
                else
                    SelectedColumnNames = new List<string>
                    {
                        "Site Page Name", "Unique Views", "Unique Users", "Item Url"
                    };

                var docAnalytics = await DocumentsAnalytics.GetPopularPages(Connection, SMResources, AuditFilter.Limit, false);
                // A null result leaves Items and HasItems as they were. An empty list binds an
                // empty view and sets HasItems to false.
                if (docAnalytics != null)
                {
                    Items = CollectionViewSource.GetDefaultView(docAnalytics);
                    HasItems = docAnalytics.Count > 0;
                }
                // The full list is kept only in view-all mode, because search, close-search and
                // export all read it from here.
                if (IsViewAll && docAnalytics != null)
                {
                    _documentAnalytics = docAnalytics;
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("Web.WebTitle"));
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with an empty message and not rethrown, so the grid keeps
                // its previous contents.
                GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Follows the same steps as the site pages load, but queries popular documents and shows
        /// three summary columns with no Item Url.
        /// </summary>
        public async void PreparePopularDocumentsAndUniqueViewers()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    PrepareViewFilters();
                }
                else
                    SelectedColumnNames = new List<string>
                    {
                        "Document Name", "Unique Views", "Unique Users"
                    };

                var docAnalytics = await DocumentsAnalytics.GetPopularDocuments(Connection, SMResources, AuditFilter.Limit, false);
                if (docAnalytics != null)
                {
                    Items = CollectionViewSource.GetDefaultView(docAnalytics);
                    HasItems = docAnalytics.Count > 0;
                }
                if (IsViewAll && docAnalytics != null)
                {
                    _documentAnalytics = docAnalytics;
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("Web.WebTitle"));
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
        /// View-all path: it sets the column order and the available columns before loading. The
        /// prepare methods are async void, so this await only waits for them to reach their first
        /// await on the data service. The grid fills once that call returns.
        /// </summary>
        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.PopularSitePagesAndViewers:
                    // Column indices 0 to 3 give the display order. Only the first header differs
                    // between the two reports.
                    DataGridColumnOrders = new List<DataGridHeader>
                    {
                        new DataGridHeader { Name = "Site Page Name", ColumnIndex = 0 },
                        new DataGridHeader { Name = "Action Count (Views)", ColumnIndex = 1 },
                        new DataGridHeader { Name = "Actor Count (Unique viewers)", ColumnIndex = 2 },
                        new DataGridHeader { Name = "Item Url", ColumnIndex = 3 }
                    };

                    // Passing true selects the column set for site pages, and false selects the
                    // set for documents.
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetPopularDocumentsAndPagesColumns(true));
                    Title = "Popular site pages and unique viewers";
                    await Task.Run(() => PreparePopularSitePagesAndUniqueViewers());
                    break;
                case ReportItemType.PopularDocumentsAndViewers:
                    DataGridColumnOrders = new List<DataGridHeader>
                    {
                        new DataGridHeader { Name = "Document Name", ColumnIndex = 0 },
                        new DataGridHeader { Name = "Action Count (Views)", ColumnIndex = 1 },
                        new DataGridHeader { Name = "Actor Count (Unique viewers)", ColumnIndex = 2 },
                        new DataGridHeader { Name = "Item Url", ColumnIndex = 3 }
                    };

                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetPopularDocumentsAndPagesColumns(false));
                    Title = "Popular documents and unique viewers";
                    await Task.Run(() => PreparePopularDocumentsAndUniqueViewers());
                    break;
            }
        }

        /// <summary>
        /// Turns the typed text into a "Web Title" filter. It adds that filter both to the audit
        /// query and to the displayed filter list, then clears the text. Empty text adds nothing,
        /// and each non-empty call adds one more filter.
        /// </summary>
        private void PrepareViewFilters()
        {
            if (!string.IsNullOrEmpty(ViewFilterText))
            {
                var viewFilter = CreateCustomValueFilter("Web Title", ViewFilterText);
                AuditFilter.ViewFilters.Add(viewFilter);
                ViewFilters.Add(PrepareGovernanceViewFilter(viewFilter));
                ViewFilterText = string.Empty;
                IsFilterApplied = true;
            }
        }

        /// <summary>
        /// Leaves search mode and restores the page index saved in _tempPageIndex. After a 600 ms
        /// pause it rebinds the full stored list.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);

            switch (ReportItemType)
            {
                case ReportItemType.PopularSitePagesAndViewers:
                case ReportItemType.PopularDocumentsAndViewers:
                    Items = CollectionViewSource.GetDefaultView(_documentAnalytics);
                    // GetDefaultView hands back the same view for the same list, so the grouping
                    // is cleared first to keep it from being added twice.
                    Items.GroupDescriptions.Clear();
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("Web.WebTitle"));
                    break;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Runs only in view-all mode, and only filters when Return is pressed with non-blank text.
        /// Any other key just falls through to the finally block.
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
                            case ReportItemType.PopularSitePagesAndViewers:
                            case ReportItemType.PopularDocumentsAndViewers:
                                // Each condition counts only if its column is currently selected,
                                // and the match is a case-insensitive substring test. Numbers and
                                // dates are compared as their ToString text, so an ActionCount of
                                // 125 matches a search for "12". The name test accepts either name
                                // column, because && binds before ||. The result is a new list, so
                                // searching never changes _documentAnalytics.
                                var filteredDocumentAnalytics = await Task.Run(() => new List<DocumentAnalytics>(_documentAnalytics.Where(item => (IsColumAvailable("Site Page Name") || IsColumAvailable("Document Name")) && item.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                                                                                   (IsColumAvailable("Item Url") && !string.IsNullOrEmpty(item.ItemUrl) && item.ItemUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                                                                   (IsColumAvailable("Site Url") && !string.IsNullOrEmpty(item.Web?.SiteUrl) && item.Web.SiteUrl.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                                                                   (IsColumAvailable("Size") && item.Size.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                                                                   (IsColumAvailable("Last Item Modified Date") && item.LastModifiedDateTime.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                                                                   (IsColumAvailable("Action Count (Views)") && item.ActionCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                                                                   (IsColumAvailable("Actor Count (Unique viewers)") && item.ActorCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                                                                   (IsColumAvailable("Activity Date") && item.CreatedDateTime.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                                                                   (IsColumAvailable("Item Id") && item.UniqueId.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                                                                   (IsColumAvailable("Web Title") && (!string.IsNullOrEmpty(item.Web?.Title) && item.Web.WebTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))))));
                                Items = CollectionViewSource.GetDefaultView(filteredDocumentAnalytics);
                                // The filtered list gets its own view, which is grouped by web
                                // title like the full list.
                                Items.GroupDescriptions.Clear();
                                Items.GroupDescriptions.Add(new PropertyGroupDescription("Web.WebTitle"));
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
        /// Clears any active search first, so the reload does not come back filtered. View-all
        /// reruns the full setup, including the columns, while the summary reruns only the chart
        /// load.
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
        #endregion
        /// <summary>
        /// Reloads the summary for the new date range unless the control was loaded manually.
        /// </summary>
        public void DateFilterChanged()
        {
            if (IsLoadedManually == false)
                GenerateChartControl(ReportItemType);
        }

        /// <summary>
        /// Sends a message asking for the full grid of this control type. This class does not open
        /// it itself.
        /// </summary>
        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.DocumentAnalyticsGridControl);
        }

        /// <summary>
        /// Writes the stored view-all list to the Excel path built from fileName, on a background
        /// task. The generator is disposed only after that task finishes. Errors are logged and not
        /// passed to the caller.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (var excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes(_documentAnalytics, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e, "");
            }
        }
    }
}
