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
    /// Interaction logic for SPFolderGridChartControlView.xaml
    /// </summary>
    public partial class SPFolderGridChartControlView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML. Caliburn.Micro binds the view model to the named
        /// elements by convention.
        /// </summary>
        public SPFolderGridChartControlView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    ///  Represents the ViewModel for the Largest Folder by Files Control.
    /// </summary>
    public class SPFolderGridChartControlViewModel : GridControlBase
    {
        // Raw collection of SPFolderProperties.
        private List<SPFolderProperties> _rawSPFolderProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="SPFolderGridChartControlViewModel"/> class.
        /// </summary>
        /// <param name="parentId">The unique identifier of the parent control.</param>
        /// <param name="goverananceConfig">The governance configuration package.</param>
        /// <param name="eventAggregator">The event aggregator for publishing and subscribing to events.</param>
        /// <param name="reportItemType">The type of report item.</param>
        /// <param name="reportsModule">The report module.</param>
        /// <param name="smResources">The list of security manager resources.</param>
        /// <param name="connection">The connection object.</param>
        /// <param name="isViewAll">The flag indicating whether to view all items.</param>
        public SPFolderGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewAll = false)
        : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            // IsViewAll is fixed at construction and defaults to false. When it is false, the
            // Prepare and Search methods never fetch or filter rows.
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Generates the chart control based on the specified report item type.
        /// </summary>
        /// <param name="reportItemType">The report item type.</param>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.LargestFolderByFiles:
                    Title = CardButtonContent = "Largest folder by files";
                    break;
            }
        }

        /// <summary>
        /// Generates the controls asynchronously based on the report item type.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async override Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.LargestFolderByFiles:
                    Title = "Largest folder by files";
                    await PrepareLargestFolderByFiles();
                    break;
            }
        }

        /// <summary>
        /// The audit date is filled in both modes. Rows are fetched only in the full view, where
        /// AuditFilter.Limit is set to 0.
        /// </summary>
        public async Task PrepareLargestFolderByFiles()
        {
            try
            {
                IsBusy = true;
                this.FillAuditFilterDate();

                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetSPFolderDataGridHeader());
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    // This must run before the fetch, because it adds to AuditFilter.ViewFilters,
                    // which goes to GetFolderProperties.
                    PrepareViewFilters();

                    // Only the first resource is used. The "as" cast yields null when the list is
                    // empty or its first entry is not an SMList.
                    _rawSPFolderProperties = await DocumentsAnalytics.GetFolderProperties(Connection, SMResources.FirstOrDefault() as SMList, AuditFilter);

                    if (_rawSPFolderProperties != null)
                    {
                        Items = CollectionViewSource.GetDefaultView(_rawSPFolderProperties);
                        // GetDefaultView returns the same view for the same list, so this sort is
                        // still in place when CloseSearch restores the raw rows.
                        Items.SortDescriptions.Add(new SortDescription("TotalFileCount", ListSortDirection.Descending));
                    }

                    // Formats with en-US grouping whatever the user's culture, so 12345 shows as
                    // "12,345".
                    TotalCount = _rawSPFolderProperties.Count.ToString("N0", new CultureInfo("en-US"));
                    HasItems = _rawSPFolderProperties.Count > 0;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, and the finally block still clears IsBusy.
                GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }


        // Adds a view filter to the audit filter based on the selected column and filter text.
        private void PrepareViewFilters()
        {
            // Only non-empty text adds a filter, and the filter always targets the "Files Count"
            // column. The text is cleared afterwards, so the next refresh does not add the same
            // filter again.
            if (!string.IsNullOrEmpty(ViewFilterText))
            {
                var viewFilter = new ViewFilter() { CustomValue = ViewFilterText, SelectedColumn = GetSelectedColumn("Files Count") };
                AuditFilter.ViewFilters.Add(viewFilter);
                ViewFilters.Add(PrepareGovernanceViewFilter(viewFilter));
                ViewFilterText = string.Empty;
                IsFilterApplied = true;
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
            // The busy indicator stays on for at least 600 ms before the rows are restored.
            await Task.Delay(600);


            // If nothing was fetched, Items keeps whatever view it already had.
            if (_rawSPFolderProperties != null)
            {
                Items = CollectionViewSource.GetDefaultView(_rawSPFolderProperties);
            }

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
                    // Only Enter with non-blank text runs a search. Other keys leave Items
                    // unchanged.
                    if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        // Matching runs on a thread-pool thread and copies hits into a new list,
                        // so _rawSPFolderProperties keeps every row. A field is tested only when
                        // its column is selected. Numbers match on their text, so "12" matches a
                        // count of 1200.
                        var spItemProperties = await Task.Run(() => new List<SPFolderProperties>(_rawSPFolderProperties.Where(item =>
                                IsColumAvailable("Name") && item.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("Folder Url") && !string.IsNullOrEmpty(item.FolderUrl) && item.FolderUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("List Title") && !string.IsNullOrEmpty(item.ListTitle) && item.ListTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("List Url") && !string.IsNullOrEmpty(item.ListUrl) && item.ListUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("Files Count") && item.TotalFileCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("Total Folders Count") && item.TotalFolderCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("Total Size") && item.TotalSize.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                                IsColumAvailable("Site Url") && !string.IsNullOrEmpty(item.SiteUrl) && item.SiteUrl.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))));

                        // A view over a new list carries no sort, so hits appear in fetch order
                        // rather than by file count.
                        Items = CollectionViewSource.GetDefaultView(spItemProperties);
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
            // Search is switched off before reloading, because the reload replaces Items with
            // unfiltered rows.
            if (!string.IsNullOrEmpty(SearchText))
            {
                IsSearchEnabled = false;
                SearchText = null;
            }

            if (IsViewAll)
            {
                // The full view refetches the rows. The card only resets its title.
                await GenerateControlsAsync();
            }
            else
                GenerateChartControl(ReportItemType);

        }
        public void ViewAll()
        {
            // The message carries ChartControlType.ListPropertiesGrid.
            PublishViewAllMessage(ChartControlType.ListPropertiesGrid);
        }

        public void DateFilterChanged()
        {
            // Skipped when IsLoadedManually is set. In card mode it only resets the title.
            if (!IsLoadedManually)
                GenerateChartControl(ReportItemType);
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
                using (ExcelGenerator excelGenerator = new ExcelGenerator())
                {
                    // The workbook is written off the UI thread, and the generator is disposed
                    // only after that work ends. It always writes every fetched row, not the
                    // searched subset.
                    await Task.Run(() =>
                    {
                        excelGenerator.CreateExcelDocumentWithAttributes(_rawSPFolderProperties, GetExcelPath(fileName));
                    });
                }
            }
            catch (Exception e)
            {
                // Export failures are logged, and the returned task still completes normally.
                GoverananceConfig.Logger.LogException(e, "");
            }
        }
    }

}
