/*
 * Builds the "Largest files" grid: a WPF code-behind plus a view model that, only when IsViewAll
 * is true, fetches file properties for the first resource through DocumentsAnalytics. The fetched
 * list is kept in _rawSPItemProperties, and Items is bound to its default collection view, sorted
 * by size. SearchData filters that raw list in the background and swaps Items for a view of the
 * result. CloseSearch swaps back to the full list grouped by UserName, and ExportReportToExcel
 * writes the raw list to a workbook. Search, close and export all read _rawSPItemProperties, so
 * PrepareLargestFilesAsync must have run first. Outside view-all mode, only the card title is set.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    using Caliburn.Micro;
    using Cyrenex.SPMigrator.Helper.Common;
    using Cyrenex.SPMigrator.Helper.ConfigPackage;
    using Cyrenex.SPMigrator.Services.Common;
    using Cyrenex.SPMigrator.SKModels.Common;
    using Cyrenex.SPMigrator.SKModels.Governance;
    using Cyrenex.SPMigrator.SKModels.SecurityManager;
    using Cyrenex.SPMigrator.SKModels.ViewModel;
    using Cyrenex.SPMigrator.WPF.App.Helper;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for SPItemGridChartControlView.xaml
    /// </summary>
    public partial class SPItemGridChartControlView : UserControl
    {
        public SPItemGridChartControlView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    ///  Represents the ViewModel for the Largest Item Control.
    /// </summary>
    public class SPItemGridChartControlViewModel : GridControlBase
    {
        // Raw collection of SPItemProperties.
        private List<SPItemProperties> _rawSPItemProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="SPItemGridChartControlViewModel"/> class.
        /// </summary>
        /// <param name="parentId">The unique identifier of the parent control.</param>
        /// <param name="goverananceConfig">The governance configuration package.</param>
        /// <param name="eventAggregator">The event aggregator for publishing and subscribing to events.</param>
        /// <param name="reportItemType">The type of report item.</param>
        /// <param name="reportsModule">The report module.</param>
        /// <param name="smResources">The list of security manager resources.</param>
        /// <param name="connection">The connection object.</param>
        /// <param name="isViewAll">The flag indicating whether to view all items.</param>
        public SPItemGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewAll = false)
        : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            // This flag chooses the path for RefreshReport and PrepareLargestFilesAsync: true
            // loads the full grid, false only sets the card title.
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Generates the chart control based on the specified report item type.
        /// </summary>
        /// <param name="reportItemType">The report item type.</param>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            // Only LargestFiles is handled; any other type leaves Title and CardButtonContent
            // unchanged.
            switch (reportItemType)
            {
                case ReportItemType.LargestFiles:
                    Title = CardButtonContent = "Largest files";
                    break;
            }
        }

        /// <summary>
        /// Generates the controls asynchronously based on the report item type.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async override Task GenerateControlsAsync()
        {
            // Switches on the instance's ReportItemType property, not a parameter; any other type
            // does nothing and the task completes at once.
            switch (ReportItemType)
            {
                case ReportItemType.LargestFiles:
                    Title = "Largest files";
                    await PrepareLargestFilesAsync();
                    break;
            }
        }

        /// <summary>
        /// IsBusy stays raised for the whole load and is lowered in finally, so a failed fetch
        /// still clears it; exceptions are logged and not rethrown, so awaiting callers never see
        /// them.
        /// </summary>
        public async Task PrepareLargestFilesAsync()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();

                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    // Column headers are rebuilt on every load, and SelectedColumnNames becomes a
                    // fresh copy of what GetSelectedColumnNames returns.
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetFilesDataGridHeader());
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());

                    // FirstOrDefault with "as" yields null when SMResources is empty or its first
                    // entry is not an SMList; only that one resource is queried.
                    _rawSPItemProperties = await DocumentsAnalytics.GetItemPropertiesOfFile(Connection, SMResources.FirstOrDefault() as SMList);

                    if (_rawSPItemProperties != null)
                    {
                        // GetDefaultView returns a view over the raw list itself, so sorting the
                        // view leaves _rawSPItemProperties in its fetched order.
                        Items = CollectionViewSource.GetDefaultView(_rawSPItemProperties);
                        // Largest first: file sizes 10, 300 and 45 display as 300, 45, 10.
                        Items.SortDescriptions.Add(new SortDescription("FileSize", ListSortDirection.Descending));
                    }

                    // Uses en-US grouping whatever the user's culture, so 1234567 shows as
                    // "1,234,567".
                    TotalCount = _rawSPItemProperties.Count.ToString("N0", new CultureInfo("en-US"));
                    HasItems = _rawSPItemProperties.Count > 0;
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
        /// Closes the search box asynchronously.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            // Fixed 600 ms pause while busy before the view is rebuilt; the method is async void,
            // so callers cannot await it.
            await Task.Delay(600);

            if (_rawSPItemProperties != null)
            {
                Items = CollectionViewSource.GetDefaultView(_rawSPItemProperties);
                // GetDefaultView returns the same view for the same list each time, so without
                // clearing, every close would add another UserName grouping; the size sort from
                // the load also remains on this view.
                Items.GroupDescriptions.Clear();
                Items.GroupDescriptions.Add(new PropertyGroupDescription("UserName"));
            }

            // The null-conditional makes the comparison false when nothing was loaded, so HasItems
            // becomes false instead of throwing.
            HasItems = _rawSPItemProperties?.Count > 0;
            IsBusy = false;
        }

        /// <summary>
        /// Searches the data asynchronously based on the search text.
        /// </summary>
        /// <param name="e">The KeyEventArgs object.</param>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    // Other keys or blank text leave Items as it is, but finally still lowers
                    // IsBusy.
                    if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        // The comparisons below already ignore case, so lowering only changes the
                        // stored SearchText.
                        SearchText = SearchText.ToLower();
                        // && binds tighter than ||, so each line is one column test, and an item
                        // matches if any selected column contains the text. Numbers are matched on
                        // their ToString form, so a FileSize of 20480 matches "048". The filter
                        // runs on the thread pool and builds a new list, leaving the raw list
                        // untouched.
                        var spItemProperties = await Task.Run(() => new List<SPItemProperties>(_rawSPItemProperties.Where(item =>
                                IsColumAvailable("Name") && !string.IsNullOrEmpty(item.ItemTitle) && item.ItemTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("Total Size") && item.FileSize.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("Url") && !string.IsNullOrEmpty(item.ItemUrl) && item.ItemUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("List Title") && !string.IsNullOrEmpty(item.ListTitle) && item.ListTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("List Url") && !string.IsNullOrEmpty(item.ListUrl) && item.ListUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("Web Title") && !string.IsNullOrEmpty(item.WebTitle) && item.WebTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("Site Url") && !string.IsNullOrEmpty(item.SiteUrl) && item.SiteUrl.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("Site Id") && item.SiteId.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))));

                        // A new list gets a new default view, so the load's size sort is not
                        // carried over, and grouping by UserName is added fresh.
                        Items = CollectionViewSource.GetDefaultView(spItemProperties);
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("UserName"));
                        HasItems = spItemProperties.Count > 0;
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
        /// Refreshes the report asynchronously.
        /// </summary>
        public async override void RefreshReport()
        {
            // Clears the search state directly, without CloseSearch's delay, so the reload or
            // title update starts at once.
            if (!string.IsNullOrEmpty(SearchText))
            {
                IsSearchEnabled = false;
                SearchText = null;
            }

            if (IsViewAll)
            {
                // Errors from the reload are caught and logged inside PrepareLargestFilesAsync, so
                // nothing escapes this async void method.
                await GenerateControlsAsync();
            }
            else
            {
                GenerateChartControl(ReportItemType);
            }
        }
        public void DateFilterChanged()
        {
            // A date change only resets the card title here; no data is fetched again.
            if (!IsLoadedManually)
                GenerateChartControl(ReportItemType);
        }

        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.ListPropertiesGrid);
        }

        /// <summary>
        /// Exports the report to an Excel file asynchronously.
        /// </summary>
        /// <param name="fileName">The name of the Excel file.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async override Task ExportReportToExcel(string fileName)
        {
            try
            {
                // The await sits inside the using block, so the generator is disposed only after
                // the background write finishes.
                using (ExcelGenerator excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() =>
                    {
                        // Exports the raw list in fetched order, not the sorted or searched view.
                        excelGenerator.CreateExcelDocumentWithAttributes(_rawSPItemProperties, GetExcelPath(fileName));
                    });
                }
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so the returned task completes normally.
                GoverananceConfig.Logger.LogException(e, "");
            }
        }
    }

}
