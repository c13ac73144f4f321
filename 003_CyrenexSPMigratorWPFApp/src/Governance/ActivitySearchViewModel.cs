/*
 * Holds the state behind an audit activity search screen and fetches one page of audit records at
 * a time from an ISPDataProvider. Date choices, search text, the chosen filter column and advanced
 * view filters are copied into one shared AuditFilter just before each fetch. Several property
 * setters start a fetch themselves, so the constructor sets two load flags while it assigns its
 * initial values and clears them at the end. A column chooser keeps an unfiltered copy of the
 * headers for text search, and a two-second timer delays updating the selected column names after
 * checkbox changes. Export fetches all matching records again and writes them in chunks to an
 * .xlsx file or a second format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Microsoft.Win32;
using Cyrenex.SKGovernance.Services;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Extensions;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// CurrentPageIndex is 0 whenever the last fetch found no items, and the paging commands use
    /// that value to refuse to move.
    /// </summary>
    public class ActivitySearchViewModel : BaseScreen
    {
        #region Fields
        private bool hasItems;

        private SKModels.GovernanceItemsPerPage currentItemsPerPage;
        /// <summary>
        /// While true, setting CurrentItemsPerPage does not fetch. The constructor sets it together
        /// with _isLoadedManually and clears both once its defaults are in place.
        /// </summary>
        public bool isFirstTimeLoad;

        private GridSettings _gridSettings;

        private ListItemModel selectedFilterColumn;
        private BindableCollection<ListItemModel> filterColumns;

        /// <summary>
        /// The first non-null header list given to DataGridColumnNames, kept so the column search
        /// can filter from the full list and restore it.
        /// </summary>
        private List<DataGridHeader> _rawDataGridColumnNames;
        private BindableCollection<DataGridHeader> dataGridColumnNames;
        private List<DataGridHeader> dataGridColumnOrders;
        private List<string> selectedColumnNames;

        /// <summary>
        /// Rows of the page returned by the last FetchData, before they are sorted for display.
        /// </summary>
        private List<AuditReportView> _rawAuditReportViews;
        private BindableCollection<AuditReportView> activities;
        private string columnSearchText;

        private List<DateFilter> dateFilters;
        private DateFilter selectedDateFilter;
        private Visibility customDatePickerVisibility;
        private DateTime? _fromDate = null;
        private DateTime? _toDate = null;

        private DateTime? fromDate;
        private DateTime? toDate;

        private DateTime fromDateStart;

        /// <summary>
        /// While true, setting ToDate does not fetch, so the constructor can assign default dates
        /// without calling the data provider.
        /// </summary>
        private bool _isLoadedManually = false;

        private AuditFilter auditFilter;
        private string activitySearchText;
        private int currentPageIndex;
        private int totalPages;
        private int totalItems;
        private Guid _parentViewModelId;

        private bool isHideAndShowPopupOpen;
        /// <summary>
        /// Column name sent with the search text. Set by FetchData and reused by the export so both
        /// use the same column.
        /// </summary>
        private string _selectedColumn;
        private BindableCollection<GovernanceViewFilter> viewFilters;
        private bool isFilterApplied;
        protected int _tempPageIndex;

        #endregion

        public bool HasItems
        {
            get { return hasItems; }
            set
            {
                hasItems = value;
                NotifyOfPropertyChange(() => HasItems);
            }
        }
        public SKModels.GovernanceItemsPerPage CurrentItemsPerPage
        {
            get
            {
                return currentItemsPerPage;
            }

            // A new page size always restarts at page 1. This setter uses _gridSettings, so the
            // constructor must create _gridSettings before it sets this property.
            set
            {
                currentItemsPerPage = value;
                NotifyOfPropertyChange(() => CurrentItemsPerPage);
                _gridSettings.PageIndex = 1;
                if (!isFirstTimeLoad)
                {
                    CurrentPageIndex = 1;
                    FetchData();
                }
            }
        }
        public ListItemModel SelectedFilterColumn
        {
            get { return selectedFilterColumn; }
            set
            {
                selectedFilterColumn = value;
                NotifyOfPropertyChange(() => SelectedFilterColumn);
            }
        }
        public BindableCollection<ListItemModel> FilterColumns
        {
            get { return filterColumns; }
            set
            {
                filterColumns = value;
                NotifyOfPropertyChange(() => FilterColumns);
            }
        }

        public BindableCollection<DataGridHeader> DataGridColumnNames
        {
            get { return dataGridColumnNames; }
            set
            {
                // Only the first assignment is copied to _rawDataGridColumnNames. Later filtered
                // lists from FilterSelectColumns replace the displayed list but leave that copy
                // alone.
                if (value != null && dataGridColumnNames == null)
                    _rawDataGridColumnNames = value.ToList();
                dataGridColumnNames = value;
                NotifyOfPropertyChange(() => DataGridColumnNames);
            }
        }

        public List<DataGridHeader> DataGridColumnOrders
        {
            get { return dataGridColumnOrders; }
            set
            {
                dataGridColumnOrders = value;
                NotifyOfPropertyChange(() => DataGridColumnNames);
            }
        }

        public List<string> SelectedColumnNames
        {
            get
            {
                return selectedColumnNames;
            }
            set
            {
                selectedColumnNames = value;
                NotifyOfPropertyChange(() => SelectedColumnNames);
            }
        }
        public BindableCollection<AuditReportView> Activities
        {
            get { return activities; }
            set
            {
                activities = value;
                NotifyOfPropertyChange(() => Activities);
            }
        }

        public string ColumnSearchText
        {
            get
            {
                return columnSearchText;
            }
            set
            {
                // TrimStart with an empty character array removes leading white space. Trailing
                // spaces stay here and are trimmed only inside the filter comparison.
                columnSearchText = value?.TrimStart(new char[] { });
                NotifyOfPropertyChange(() => ColumnSearchText);
                FilterSelectColumns();
            }
        }

        private bool hasDataGridColumns = true;
        public bool HasDataGridColumns
        {
            get { return hasDataGridColumns; }
            set
            {
                hasDataGridColumns = value;
                NotifyOfPropertyChange(() => HasDataGridColumns);
            }
        }
        public List<DateFilter> DateFilters
        {
            get
            {
                return dateFilters;
            }
            set
            {
                dateFilters = value;
                NotifyOfPropertyChange(() => DateFilters);
            }
        }

        public DateFilter SelectedDateFilter
        {
            get
            {
                return selectedDateFilter;
            }
            set
            {
                selectedDateFilter = value;
                NotifyOfPropertyChange(() => SelectedDateFilter);
                // The custom date picker's visibility is computed from SelectedDateFilter, so the
                // view is told to read it again here.
                NotifyOfPropertyChange(() => CustomDatePickerVisibility);
            }
        }

        private Visibility dateFilterVisibility = Visibility.Visible;
        public Visibility DateFilterVisibility
        {
            get
            {
                return dateFilterVisibility;
            }
            set
            {
                dateFilterVisibility = value;
                NotifyOfPropertyChange(() => DateFilterVisibility);
            }
        }
        public Visibility CustomDatePickerVisibility
        {
            get
            {
                // DateFilter.None means the user supplies a range through FromDate and ToDate
                // instead of a preset period.
                return SelectedDateFilter == DateFilter.None ? Visibility.Visible : Visibility.Collapsed;
            }
            set
            {
                customDatePickerVisibility = value;
                NotifyOfPropertyChange(() => CustomDatePickerVisibility);
            }
        }

        public DateTime? FromDate
        {
            get
            {
                return fromDate;
            }
            set
            {
                // Writes the same value to both backing fields, so _fromDate always matches
                // FromDate.
                fromDate = _fromDate = value;

                // Raising ToDate keeps the range ordered, and that setter can start a fetch. A
                // null ToDate makes the lifted comparison false, so the first assignment in the
                // constructor does not change ToDate.
                if (value > ToDate)
                {
                    ToDate = value;
                }
                NotifyOfPropertyChange(() => FromDate);
            }
        }

        public DateTime? ToDate
        {
            get
            {
                return toDate;
            }
            set
            {
                _toDate = toDate = value;
                // Any change to the end date starts a new search from page 1, except during
                // construction or while a fetch is running.
                if (_isLoadedManually == false && !IsBusy)
                {
                    CurrentPageIndex = 1;
                    FetchData();
                }
                NotifyOfPropertyChange(() => ToDate);
            }
        }
        public DateTime FromDateStart
        {
            get
            {
                return fromDateStart;
            }
            set
            {
                fromDateStart = value;
                NotifyOfPropertyChange(() => FromDateStart);
            }
        }

        private GovernanceConfigPackage GoverananceConfig { get; set; }

        public AuditFilter AuditFilter
        {
            get
            {
                return auditFilter;
            }
            set
            {
                auditFilter = value;
                NotifyOfPropertyChange(() => AuditFilter);
            }
        }

        public List<SMResource> SMResources { get; set; }
        public string ActivitySearchText
        {
            get
            {
                return activitySearchText;
            }
            set
            {
                activitySearchText = value;
                NotifyOfPropertyChange(() => ActivitySearchText);
            }
        }

        public int CurrentPageIndex
        {
            get
            {
                return currentPageIndex;
            }
            set
            {
                currentPageIndex = value;
                NotifyOfPropertyChange(() => CurrentPageIndex);
            }
        }

        public int TotalPages
        {
            get
            {
                return totalPages;
            }
            set
            {
                totalPages = value;
                NotifyOfPropertyChange(() => TotalPages);
            }
        }
        public int TotalItems
        {
            get
            {
                return totalItems;
            }
            set
            {
                totalItems = value;
                NotifyOfPropertyChange(() => TotalItems);
            }
        }

        public Connection Connection { get; set; }
        public bool IsHideAndShowPopupOpen
        {
            get
            {
                return isHideAndShowPopupOpen;
            }
            set
            {
                isHideAndShowPopupOpen = value;
                // Closing the column popup clears the column search, which puts the full header
                // list back through FilterSelectColumns.
                if (value == false)
                    ColumnSearchText = string.Empty;
                NotifyOfPropertyChange(() => IsHideAndShowPopupOpen);
            }
        }
        public BindableCollection<GovernanceViewFilter> ViewFilters
        {
            get { return viewFilters; }
            set
            {
                viewFilters = value;
                NotifyOfPropertyChange(() => ViewFilters);
            }
        }
        public bool IsFilterApplied
        {
            get { return isFilterApplied; }
            set
            {
                isFilterApplied = value;
                NotifyOfPropertyChange(() => IsFilterApplied);
            }
        }

        public ActivitySearchViewModel(Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator,
            List<SMResource> smResources, Connection connection)
        {
            // Page 0 until the first fetch reports results.
            CurrentPageIndex = 0;
            // Turns off the fetches that the ToDate and CurrentItemsPerPage setters would
            // otherwise start while the defaults below are assigned.
            isFirstTimeLoad = _isLoadedManually = true;

            _parentViewModelId = parentId;
            EventAggregator = eventAggregator;

            GoverananceConfig = governanceBaseFactory.GovernanceConfigPackage;
            Connection = connection;
            SMResources = smResources;

            // The default enum value and LastSixMonths are left out of the date choices offered.
            DateFilters = Enum.GetValues(typeof(DateFilter)).Cast<DateFilter>().Where(s => s != default(DateFilter) && s != DateFilter.LastSixMonths).ToList();
            SelectedDateFilter = DateFilter.LastWeek;

            // FromDate is assigned first and its value is then given to ToDate. ToDate is still
            // null when FromDate runs, so FromDate does not change it.
            ToDate = FromDate = DateTime.Today;

            // Must exist before CurrentItemsPerPage is set below, because that setter writes
            // _gridSettings.PageIndex.
            _gridSettings = new GridSettings();

            AuditFilter = new AuditFilter
            {
                DateFilter = DateFilter.LastWeek
            };

            FromDateStart = GovernanceConstant.FromDateByRetention;
            CurrentItemsPerPage = SKModels.GovernanceItemsPerPage.Thousand;

            // From here on, date and page-size changes start fetches. The first load comes from
            // FetchData being called later, for example by RefreshScreen.
            isFirstTimeLoad = _isLoadedManually = false;
            PrepareFilterSearchColumns();
            delayTimer = new Timer(2000);
        }
        /// <summary>
        /// Fills the column chooser and filter-column list. The first header is treated as the
        /// Select All entry: it is left out of DataGridColumnOrders and of the selected names.
        /// </summary>
        private void PrepareFilterSearchColumns()
        {
            IEnumerable<DataGridHeader> dataGridColumnNames = ModelHelper.GetFilterColumns(SPItemType.SPValid, ReportType.Complete, false);

            // The first assignment, so the setter also stores this list as the unfiltered copy.
            DataGridColumnNames = new BindableCollection<DataGridHeader>(dataGridColumnNames);
            FilterColumns = new BindableCollection<ListItemModel>(ModelHelper.GetFilterColumnNames());
            SelectedFilterColumn = FilterColumns.FirstOrDefault();
            SelectedColumnNames =
                DataGridColumnNames
                    .Where(s => !s.Name.EqualInvariant(Constant.SelectAll, StringComparison.InvariantCultureIgnoreCase) && s.IsSelected)
                    .Select(s => s.Name)
                    .ToList();
            DataGridColumnOrders = dataGridColumnNames.Skip(1).ToList();
        }

        /// <summary>
        /// Marks the screen busy, copies the date choices into AuditFilter and asks the provider
        /// for the current page. The rows are sorted newest first by CreationTime, and a second
        /// call gets the total match count. Errors are only logged. The finally block always sets
        /// HasItems from what is displayed and clears IsBusy, so callers that set IsBusy themselves
        /// find it already false afterwards.
        /// </summary>
        public async Task FetchData()
        {
            try
            {
                IsBusy = true;
                FillAuditFilter();
                using (ISPDataProvider spDataProvider = GoverananceConfig.GetInstance<ISPDataProvider>())
                {
                    // The "All" entry becomes an empty column name. If no column is selected, the
                    // value is null.
                    _selectedColumn = (SelectedFilterColumn != null && SelectedFilterColumn.DisplayName.Equals("All"))
                        ? "" : SelectedFilterColumn?.DisplayName;
                    _rawAuditReportViews = await spDataProvider.GetAuditReports(SMResources, AuditFilter,
                        ActivitySearchText, CurrentItemsPerPage, CurrentPageIndex, _selectedColumn);

                    Activities = new BindableCollection<AuditReportView>(_rawAuditReportViews.OrderByDescending(s => s.CreationTime));

                    int totalItems = await spDataProvider.GetAuditReportsSearchCount(SMResources, AuditFilter,
                        ActivitySearchText, _selectedColumn);

                    TotalItems = totalItems;
                    // Page 0 when nothing matched. A first successful search moves from page 0 to
                    // page 1, and any other page index is kept.
                    CurrentPageIndex = totalItems > 0 ? (CurrentPageIndex == 0 ? 1 : CurrentPageIndex) : 0;
                    // Ceiling division. With 2500 items and a page size of 1000, 2500 % 1000 = 500
                    // > 0, so 2500 / 1000 + 1 = 3 pages. 2000 items give exactly 2. An empty page
                    // gives 0 pages even if the count is not 0.
                    _gridSettings.TotalPages = TotalPages = !Activities.Any() ? 0 : ((totalItems % Convert.ToInt32(CurrentItemsPerPage)) > 0 ?
                        ((totalItems / Convert.ToInt32(CurrentItemsPerPage)) + 1) : Convert.ToInt32(totalItems / Convert.ToInt32(CurrentItemsPerPage)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e, "");
            }
            finally
            {
                HasItems = Activities?.Count > 0;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Custom dates are copied only for DateFilter.None. For preset filters, any From/To values
        /// already on AuditFilter are left unchanged.
        /// </summary>
        public void FillAuditFilter()
        {
            AuditFilter.DateFilter = SelectedDateFilter;
            if (SelectedDateFilter == DateFilter.None)
            {
                AuditFilter.FromDateTime = FromDate;
                AuditFilter.ToDateTime = ToDate;
            }
        }

        /// <summary>
        /// Searches when Enter is pressed or when the search box is empty or white space, so
        /// clearing the box restores the results without pressing Enter. The page index is not
        /// reset here.
        /// </summary>
        public async void RefreshActivity(KeyEventArgs e)
        {
            if (Key.Return == e.Key ||
                string.IsNullOrWhiteSpace(ActivitySearchText))
                await FetchData();
        }

        public async void RefreshScreen()
        {
            await FetchData();
        }

        public void FilterSelectColumns()
        {
            if (string.IsNullOrEmpty(ColumnSearchText))
            {
                DataGridColumnNames = new BindableCollection<DataGridHeader>(_rawDataGridColumnNames);
                SelectedColumnNames = new List<string>(GetSelectedColumnNames());
            }
            else
            {
                DataGridColumnNames
                    = new BindableCollection<DataGridHeader>(_rawDataGridColumnNames.Where
                        (c => c.Name.ToLower().Contains(ColumnSearchText.ToLower().Trim())));
            }
            HasDataGridColumns = DataGridColumnNames.Count > 0;
        }

        /// <summary>
        /// For a custom range, fetches are started by the date setters instead of here.
        /// </summary>
        public void DateFilterChanged()
        {
            if (SelectedDateFilter != DateFilter.None)
                RefreshScreen();
        }

        public async Task Next()
        {
            // Index 0 means there are no results, so there is no next page.
            if (!IsBusy && CurrentPageIndex < TotalPages && CurrentPageIndex != 0)
            {
                IsBusy = true;

                CurrentPageIndex = CurrentPageIndex + 1;
                // _gridSettings.PageIndex is kept equal to the page being requested.
                _gridSettings.PageIndex = CurrentPageIndex;
                await FetchData();

                IsBusy = false;
            }
        }

        public async Task Previous()
        {
            if (!IsBusy && CurrentPageIndex > 1)
            {
                IsBusy = true;

                CurrentPageIndex = CurrentPageIndex - 1;
                _gridSettings.PageIndex = CurrentPageIndex;
                await FetchData();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Unlike Next and Previous, First and Last do not check IsBusy.
        /// </summary>
        public async Task First()
        {
            if (CurrentPageIndex != 1 && CurrentPageIndex != 0)
            {
                IsBusy = true;

                CurrentPageIndex = 1;
                _gridSettings.PageIndex = CurrentPageIndex;
                await FetchData();

                IsBusy = false;
            }
        }

        public async Task Last()
        {
            if (CurrentPageIndex != TotalPages && CurrentPageIndex != 0)
            {
                IsBusy = true;

                // Reads the page count from _gridSettings, which FetchData keeps equal to
                // TotalPages.
                CurrentPageIndex = _gridSettings.TotalPages;
                _gridSettings.PageIndex = CurrentPageIndex;
                await FetchData();

                IsBusy = false;
            }
        }
        private int selectedExcelFormatIndex;
        public int SelectedExcelFormatIndex
        {
            get
            {
                return selectedExcelFormatIndex;
            }
            set
            {
                selectedExcelFormatIndex = value;
                NotifyOfPropertyChange(() => SelectedExcelFormatIndex);
            }
        }
        private bool _isExcelCreationInProgress = false;
        public async Task ExportReport()
        {
            // Blocks a second export while one is running. The flag and IsBusy are reset after the
            // dialog closes, whether or not a file was written.
            if (!_isExcelCreationInProgress)
            {
                IsBusy = true;
                _isExcelCreationInProgress = true;
                SaveFileDialog dialog = new SaveFileDialog
                {
                    FileName = "Activity Search",

                };

                dialog.FilterExcel();
                var dr = dialog.ShowDialog();

                // ShowDialog returns a nullable bool, and only an explicit true means a file name
                // was confirmed.
                if (dr == true)
                {
                    await ExportReportToExcel(dialog.FileName);
                }

                _isExcelCreationInProgress = false;
                IsBusy = false;
            }
        }
        private bool _isSelectAllChecked = false;
        /// <summary>
        /// Handles a checkbox in the column chooser. Select All sets every header whose CanEnable
        /// is true. Any other box updates Select All to show whether all the remaining headers are
        /// selected. If nothing is left selected, the second header is selected again. The update
        /// of SelectedColumnNames is then delayed by the timer.
        /// </summary>
        public void CheckedColumn(DataGridHeader dataGridHeader, bool isChecked)
        {
            // Setting IsSelected on headers inside this method could call it again. The flag makes
            // those nested calls return at once.
            if (!_isSelectAllChecked)
            {
                _isSelectAllChecked = true;

                // Writes the backing field directly, so no change notification is raised and
                // ColumnSearchText is not cleared.
                isHideAndShowPopupOpen = true;
                // The Elapsed handler is attached only once, on the first checkbox change.
                if (!_isFirstTimeSelected)
                {
                    delayTimer.Elapsed += DelayTimer_Elapsed;
                    _isFirstTimeSelected = true;
                }
                if (dataGridHeader.Name.EqualInvariant(Constant.SelectAll, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (DataGridHeader col in DataGridColumnNames.Where(col => col.CanEnable))
                    {
                        col.IsSelected = isChecked;
                    }
                }
                else
                {
                    DataGridHeader header = DataGridColumnNames.FirstOrDefault(s => s.Name.EqualInvariant(Constant.SelectAll, StringComparison.InvariantCultureIgnoreCase));
                    // Skip(1) relies on Select All being the first header.
                    if (header != null)
                        header.IsSelected = DataGridColumnNames.Skip(1).All(s => s.IsSelected);
                }

                if (!DataGridColumnNames.Any(s => s.IsSelected) && DataGridColumnNames.Count > 1)
                    DataGridColumnNames[1].IsSelected = true;

                if (!IsBusy)
                {
                    // A running timer is stopped and started again, so the delay restarts. Several
                    // quick clicks lead to one update two seconds after the last click.
                    if (!delayTimer.Enabled)
                    {
                        delayTimer.Enabled = true;
                    }
                    else
                    {
                        delayTimer.AutoReset = false;
                        delayTimer.Enabled = false;
                        delayTimer.Enabled = true;
                    }
                }

                _isSelectAllChecked = false;
            }
        }

        protected Timer delayTimer;
        private bool _isFirstTimeSelected;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread unless a synchronizing object
        /// is set, so this handler runs off the UI thread.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stops the timer, so a timer still set to AutoReset fires only once per click burst.
            delayTimer.Enabled = false;
            SelectedColumnNames = new List<string>(GetSelectedColumnNames());
        }
        /// <summary>
        /// Returns a deferred query over the current headers, so callers copy it into a new list to
        /// fix the result at that moment.
        /// </summary>
        protected IEnumerable<string> GetSelectedColumnNames()
        {
            return DataGridColumnNames.Where(s => !s.Name.EqualInvariant(Constant.SelectAll, StringComparison.InvariantCultureIgnoreCase)
            && s.IsSelected).Select(s => s.Name);
        }
        protected IEnumerable<DataGridHeader> GetSelectedColumnHeaders()
        {
            return DataGridColumnNames.Where(s => !s.Name.EqualInvariant(Constant.SelectAll, StringComparison.InvariantCultureIgnoreCase)
            && s.IsSelected);
        }

        public void OnShowOrHideClick()
        {
            IsHideAndShowPopupOpen = true;
        }

        public async Task ShowAdvancedSearchAsync()
        {
            try
            {
                IsBusy = true;
                // With at most the Select All header there is nothing to filter on. The finally
                // block still clears IsBusy after this early return.
                if (DataGridColumnNames.Count <= 1)
                {
                    return;
                }
                // Receives the headers without Select All, plus the current view filters and audit
                // operations, so the dialog can start from the existing state.
                AdvanceFilterDialogViewModel activityItemInfoDialog = new AdvanceFilterDialogViewModel(GoverananceConfig, ViewModelId, DataGridColumnNames.Skip(1).ToList(), ViewFilters, AuditFilter.AuditOperations, ReportItemType.All);

                IMetroDialogManager dilaogManger = GoverananceConfig.GetInstance<IMetroDialogManager>();
                ModalPopupResult result = await dilaogManger.ShowModalPopup(activityItemInfoDialog, this);
                if (result.Result == MetroDialogResult.Ok)
                {
                    ViewFilters = (BindableCollection<GovernanceViewFilter>)result.Data;

                    // The filter counts as applied only if the first returned filter has a column
                    // selected. Otherwise any earlier view filters are removed from AuditFilter.
                    if (ViewFilters.Count > 0 && ViewFilters.FirstOrDefault().SelectedColumn != null)
                    {
                        IsFilterApplied = true;
                        AuditFilter.ViewFilters = ViewFilters.Select(ModelHelper.PrepareViewFilter).ToList();
                    }
                    else
                    {
                        IsFilterApplied = false;
                        AuditFilter.ViewFilters = null;
                    }
                    // The current page index is kept for this search.
                    await FetchData();
                }

            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches every matching record again, ignoring the grid's page, and writes them in chunks
        /// of SKConstant.ExportLimitPerSheet. Errors are logged and not thrown again, so
        /// ExportReport still resets its flags.
        /// </summary>
        public async Task ExportReportToExcel(string fileName)
        {
            try
            {
                // Removes ".xlsx" wherever it appears in the path, then adds it back once when
                // format index 0 is selected. Other formats use the path as chosen.
                if (fileName.Contains(".xlsx"))
                {
                    fileName = fileName.Replace(".xlsx", "");
                }
                string path = SelectedExcelFormatIndex == 0 ? fileName + ".xlsx" : fileName;
                List<AuditReportView> auditReports = new List<AuditReportView>();
                using (ISPDataProvider spDataProvider = GoverananceConfig.GetInstance<ISPDataProvider>())
                {
                    // Uses GovernanceItemsPerPage.None and page 0 in place of the grid's paging
                    // values, with the column name saved by the last FetchData.
                    auditReports = await spDataProvider.GetAuditReports(SMResources, AuditFilter, ActivitySearchText, GovernanceItemsPerPage.None, 0, _selectedColumn);
                }
                int itemsPerSheet = SKConstant.ExportLimitPerSheet;
                // Ceiling division for the number of chunks. With a limit of 10000, 25000 records
                // give 2 + 1 = 3 chunks, which take records 0–9999, 10000–19999 and 20000–24999.
                int noOfSheets = auditReports.Count / itemsPerSheet + (auditReports.Count % itemsPerSheet == 0 ? 0 : 1);

                bool firstTime = true;
                for (int i = 0; i < noOfSheets; i++)
                {
                    // Each chunk becomes its own DataTable built from the records between i ×
                    // itemsPerSheet and the next limit.
                    DataTable exportDataTable = await GetAuditReportViewTable(auditReports.Skip(i * itemsPerSheet).Take(itemsPerSheet).ToList());

                    using (ExcelGenerator excelGenerator = new ExcelGenerator())
                    {
                        // For .xlsx, firstTime is true only for the first chunk and false after
                        // it. The CSV call has no such flag and gets the same path for each chunk.
                        if (SelectedExcelFormatIndex == 0)
                        {
                            // Each write runs on a worker thread so the UI stays responsive, and a
                            // new ExcelGenerator is created for each chunk.
                            await Task.Run(() =>
                            excelGenerator.ExportDataTableToExcel(exportDataTable, path, firstTime)
                            );
                            firstTime = false;
                        }
                        else
                            await Task.Run(() =>
                            excelGenerator.CreateExcelDocumentInCSV(exportDataTable, path)
                            );

                    }
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e, "");
            }

        }

        /// <summary>
        /// Turns records into a DataTable with one column for each public property of
        /// AuditReportView. Columns are added by name only, so each has the default string type,
        /// and values are converted when they are stored.
        /// </summary>
        private async Task<DataTable> GetAuditReportViewTable(List<AuditReportView> auditReports)
        {
            using (DataTable exportDataTable = new DataTable())
            {

                foreach (var property in typeof(AuditReportView).GetProperties())
                {
                    exportDataTable.Columns.Add(property.Name);
                }

                IList<PropertyInfo> props = new List<PropertyInfo>(typeof(AuditReportView).GetProperties());
                if (auditReports != null)
                {
                    foreach (var item in auditReports)
                    {
                        try
                        {
                            DataRow exportRow = exportDataTable.NewRow();
                            foreach (var prop in props)
                            {
                                // A null value, or one whose text equals the string checked here,
                                // is not written, so that cell stays empty.
                                if (prop.GetValue(item, null) != null && prop.GetValue(item, null).ToString() != "1/1/0001 12:00:00 AM")
                                {
                                    exportRow[prop.Name] = prop.GetValue(item, null);
                                }
                            }
                            exportDataTable.Rows.Add(exportRow);
                        }
                        catch (Exception e)
                        {
                            GoverananceConfig.Logger.LogException(e, "");
                        }
                    }
                }
                return await Task.FromResult(exportDataTable);
            }
        }
    }
}
