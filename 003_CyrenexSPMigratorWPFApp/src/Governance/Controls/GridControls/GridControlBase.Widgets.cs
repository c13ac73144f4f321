using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Microsoft.Win32;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// What the grid reports share beyond the base: the card texts and totals, the analytics
    /// services (made on first use from the governance config), the date and view filters sent with
    /// each query, the custom widget load, and the export through a save dialog.
    /// </summary>
    public abstract partial class GridControlBase
    {
        private string cardButtonContent;
        private string totalCount;
        private string totalCountMessage;
        private Visibility totalCountVisibility = Visibility.Collapsed;
        private int totalItems;
        private int totalPages;
        private int currentPageIndex;
        private int currentItemsPerPage = 25;
        private int selectedExcelFormatIndex;
        private bool isAdvanceFilterVisible;
        private ISiteAnalytics siteAnalytics;
        private IListAnalytics listAnalytics;
        private IUserAnalytics userAnalytics;
        private ISecurityAnalytics securityAnalytics;
        private IDocumentsAnalytics documentsAnalytics;
        private ISharingAnalytics sharingAnalytics;

        /// <summary>Constructor of the grids made without a parent screen (no view-all message is sent).</summary>
        protected GridControlBase(GovernanceConfigPackage goverananceConfig, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, SPMigrator.Helper.Common.Connection connection)
            : this(Guid.Empty, goverananceConfig, null, reportItemType, reportsModule, smResources, connection)
        {
        }

        /// <summary>Constructor of a grid opened from a saved chart (its graph context names the report and its filters).</summary>
        protected GridControlBase(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, SPMigrator.Helper.Common.Connection connection, GraphContext graphContext)
            : this(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            GraphContext = graphContext;
        }

        /// <summary>The caption of the card's button (the report's name).</summary>
        public string CardButtonContent { get => cardButtonContent; set { cardButtonContent = value; NotifyOfPropertyChange(() => CardButtonContent); } }
        /// <summary>The report's total, formatted for display.</summary>
        public string TotalCount { get => totalCount; set { totalCount = value; NotifyOfPropertyChange(() => TotalCount); } }
        public string TotalCountMessage { get => totalCountMessage; set { totalCountMessage = value; NotifyOfPropertyChange(() => TotalCountMessage); } }
        public Visibility TotalCountVisibility { get => totalCountVisibility; set { totalCountVisibility = value; NotifyOfPropertyChange(() => TotalCountVisibility); } }
        public int TotalItems { get => totalItems; set { totalItems = value; NotifyOfPropertyChange(() => TotalItems); } }
        public int TotalPages { get => totalPages; set { totalPages = value; NotifyOfPropertyChange(() => TotalPages); } }
        public int CurrentPageIndex { get => currentPageIndex; set { currentPageIndex = value; NotifyOfPropertyChange(() => CurrentPageIndex); } }
        /// <summary>Whether the advanced filter panel is open.</summary>
        public bool IsAdvanceFilterVisible { get => isAdvanceFilterVisible; set { isAdvanceFilterVisible = value; NotifyOfPropertyChange(() => IsAdvanceFilterVisible); } }
        /// <summary>The export format chosen: 0 an Excel workbook, 1 comma-separated text.</summary>
        public int SelectedExcelFormatIndex { get => selectedExcelFormatIndex; set { selectedExcelFormatIndex = value; NotifyOfPropertyChange(() => SelectedExcelFormatIndex); } }
        public int CurrentItemsPerPage { get => currentItemsPerPage; set { currentItemsPerPage = value; NotifyOfPropertyChange(() => CurrentItemsPerPage); } }

        /// <summary>True when the chosen resources are lists or libraries rather than sites.</summary>
        public bool IsListResources => SMResources != null && SMResources.Count > 0 && SMResources.All(s =>
            s.SPSiteObject == SharePointSiteObject.List || s.SPSiteObject == SharePointSiteObject.Library || s.SPSiteObject == SharePointSiteObject.ListAndLibrary);

        protected ISiteAnalytics SiteAnalytics { get => siteAnalytics ?? (siteAnalytics = GoverananceConfig.GetInstance<ISiteAnalytics>()); set => siteAnalytics = value; }
        protected IListAnalytics ListAnalytics { get => listAnalytics ?? (listAnalytics = GoverananceConfig.GetInstance<IListAnalytics>()); set => listAnalytics = value; }
        protected IUserAnalytics UserAnalytics { get => userAnalytics ?? (userAnalytics = GoverananceConfig.GetInstance<IUserAnalytics>()); set => userAnalytics = value; }
        protected ISecurityAnalytics SecurityAnalytics { get => securityAnalytics ?? (securityAnalytics = GoverananceConfig.GetInstance<ISecurityAnalytics>()); set => securityAnalytics = value; }
        protected ISharingAnalytics SharingAnalytics { get => sharingAnalytics ?? (sharingAnalytics = GoverananceConfig.GetInstance<ISharingAnalytics>()); set => sharingAnalytics = value; }
        /// <summary>Reads the audit rows of the grid's resources from SharePoint (made on first use).</summary>
        protected Cyrenex.SKGovernance.Services.SPHelper.ISPDataProvider SPDataProvider { get => spDataProvider ?? (spDataProvider = GoverananceConfig.GetInstance<Cyrenex.SKGovernance.Services.SPHelper.ISPDataProvider>()); set => spDataProvider = value; }
        private Cyrenex.SKGovernance.Services.SPHelper.ISPDataProvider spDataProvider;
        protected IDocumentsAnalytics DocumentsAnalytics { get => documentsAnalytics ?? (documentsAnalytics = GoverananceConfig.GetInstance<IDocumentsAnalytics>()); set => documentsAnalytics = value; }

        /// <summary>Puts the chosen date filter on AuditFilter; the services turn it into a period (AuditPeriod).</summary>
        protected void FillAuditFilterDate()
        {
            if (AuditFilter == null)
                AuditFilter = new AuditFilter();
            if (AuditFilter.ViewFilters == null)
                AuditFilter.ViewFilters = new List<ViewFilter>();
            AuditFilter.DateFilter = SelectedDateFilter;
            AuditFilter.FromDateTime = FromDate;
            AuditFilter.ToDateTime = ToDate;
        }

        /// <summary>Fills the date filter and shows it after the report's title, e.g. "Sites with last activity (Last30Days)".</summary>
        protected void AppendDateFilter(string title)
        {
            FillAuditFilterDate();
            switch (SelectedDateFilter)
            {
                case DateFilter.None:
                case DateFilter.AllTime:
                    Title = title;
                    break;
                case DateFilter.CustomDateRange:
                    Title = $"{title} ({FromDate:d} - {ToDate:d})";
                    break;
                default:
                    Title = $"{title} ({SelectedDateFilter})";
                    break;
            }
        }

        /// <summary>
        /// A custom widget takes its title, period, audit operations and filters from its saved
        /// graph context; the grid shows every column the report offers.
        /// </summary>
        protected void InitCustomWidgetColumnsAndFilters()
        {
            if (AuditFilter == null)
                AuditFilter = new AuditFilter();
            if (GraphContext == null)
            {
                AuditFilter.ViewFilters = AuditFilter.ViewFilters ?? new List<ViewFilter>();
                return;
            }

            Title = CardButtonContent = GraphContext.Name;
            AuditFilter.DateFilter = SelectedDateFilter = GraphContext.DateFilter;
            AuditFilter.FromDateTime = FromDate = GraphContext.FromDate;
            AuditFilter.ToDateTime = ToDate = GraphContext.ToDate;
            AuditFilter.AuditOperations = GraphContext.AuditOperations;
            AuditFilter.ViewFilters = GraphContext.ViewFilters?.Where(s => s.SelectedColumn != null).Select(ModelHelper.PrepareViewFilter).ToList() ?? new List<ViewFilter>();
            ViewFilters = GraphContext.ViewFilters ?? new BindableCollection<GovernanceViewFilter>();
            IsFilterApplied = AuditFilter.ViewFilters.Count > 0;
            if (DataGridColumnNames != null)
                SelectedColumnNames = new List<string>(GetSelectedColumnNames());
        }

        /// <summary>
        /// Shows a custom widget's rows; with canApplyGroupBy the rows are grouped by the column the
        /// filter names (AuditFilter.GroupByName).
        /// </summary>
        protected void InitCustomWidgetItems<T>(List<T> items, bool canApplyGroupBy = false)
        {
            items = items ?? new List<T>();
            Execute.OnUIThread(() =>
            {
                Items = CollectionViewSource.GetDefaultView(items);
                if (canApplyGroupBy && !string.IsNullOrEmpty(AuditFilter?.GroupByName))
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(AuditFilter.GroupByName));
            });
            HasItems = items.Count > 0;
            TotalItems = items.Count;
            TotalCount = items.Count.ToString("N0", new System.Globalization.CultureInfo("en-US"));
        }

        /// <summary>The column of the grid with this name (null when the report has none).</summary>
        protected DataGridHeader GetSelectedColumn(string columnName)
        {
            return DataGridColumnNames?.FirstOrDefault(s => string.Equals(s.Name, columnName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>A filter "column contains value" (the chart value a view-all grid was opened from).</summary>
        protected ViewFilter CreateCustomValueFilter(string columnName, string value)
        {
            return new ViewFilter
            {
                SelectedColumn = GetSelectedColumn(columnName) ?? new DataGridHeader(columnName, true),
                FilterOperator = FilterOperator.Contains,
                CustomValue = value,
                IsChecked = true
            };
        }

        /// <summary>A filter "column equals value"; a date column compares dates, a text column the text.</summary>
        protected ViewFilter CreateFilter(string value, string columnName, SGFieldType? controlType = null)
        {
            var column = GetSelectedColumn(columnName) ?? new DataGridHeader(columnName, true);
            var filter = new ViewFilter { SelectedColumn = column, FilterOperator = FilterOperator.Equals, CustomValue = value, IsChecked = true };
            var type = controlType ?? column.ControlType;
            if ((type == SGFieldType.DateTime || type == SGFieldType.Date || type == SGFieldType.DateOnly) && DateTime.TryParse(value, out var date))
                filter.DateTime = date;
            return filter;
        }

        /// <summary>A filter "activity date is this day" (the chart's date segment, e.g. "3/14/2024").</summary>
        protected ViewFilter CreateActivityDateFilter(string value)
        {
            return CreateFilter(value, "Activity Date", SGFieldType.DateTime);
        }

        /// <summary>A filter "activity is one of these operations" (the chart's activity segment).</summary>
        protected ViewFilter CreateActivityFilter(List<AuditOperation> operations)
        {
            return new ViewFilter
            {
                SelectedColumn = GetSelectedColumn("Activity") ?? new DataGridHeader("Activity", true),
                FilterOperator = FilterOperator.Equals,
                AuditOperations = operations == null ? new List<AuditOperation>() : new List<AuditOperation>(operations),
                IsChecked = true
            };
        }

        /// <summary>A filter "yes/no column is value" (e.g. "Is External User" = Yes).</summary>
        protected ViewFilter CreateBooleanFilter(string columnName, bool value)
        {
            return CreateFilter(BooleanToYesNoText(value), columnName, SGFieldType.Boolean);
        }

        /// <summary>A filter "the activity was on this kind of item" (File, Folder, ListItem ...).</summary>
        protected ViewFilter CreateActivityOnFilter(string value)
        {
            return CreateFilter(value, "Activity On");
        }

        /// <summary>The editable row the filter panel shows for a filter sent with the query.</summary>
        protected GovernanceViewFilter PrepareGovernanceViewFilter(ViewFilter viewFilter)
        {
            return viewFilter.PrepareGovernanceViewFilter(DataGridColumnNames ?? Enumerable.Empty<DataGridHeader>(), Enum.GetValues(typeof(FilterOperator)).Cast<FilterOperator>().Distinct());
        }

        /// <summary>Shows the chart value the grid was opened from as a filter on the given column.</summary>
        protected void FillAdvanceFilter(string columnName)
        {
            if (string.IsNullOrEmpty(ViewFilterText))
                return;
            var filter = CreateFilter(ViewFilterText, columnName);
            ViewFilters.Add(PrepareGovernanceViewFilter(filter));
            IsFilterApplied = true;
        }

        /// <summary>
        /// The report's columns: every column it offers in the full grid, its short set on the card.
        /// Reports whose view model sets the columns itself keep them.
        /// </summary>
        protected void PrepareDatagridColumns(bool isViewAll)
        {
            List<DataGridHeader> columns;
            switch (ReportItemType)
            {
                case ReportItemType.SHAREPOint_SITE_WITH_UNIQUE_PERMISSION:
                    columns = ModelHelper.GetSitesWithUniquePermissions();
                    break;
                case ReportItemType.LIST_LIB_WITH_UNIQUE_PERMISSION:
                    columns = ModelHelper.GetListLibWithUniquePermissionsColumns();
                    break;
                case ReportItemType.EXTERNAL_USER_PERMISSION:
                    columns = ModelHelper.GetSecurityListLibWithUniquePermissions();
                    break;
                default:
                    columns = ModelHelper.GetActivitySearchDefaultColumns();
                    break;
            }
            if (!isViewAll)
                columns = columns.Where(s => s.IsSelected).ToList();
            if (DataGridColumnNames == null || DataGridColumnNames.Count == 0 || isViewAll)
                DataGridColumnNames = new BindableCollection<DataGridHeader>(columns);
        }

        /// <summary>The rows with a public property whose text contains the search text (ignoring case).</summary>
        protected List<T> SearchInItems<T>(List<T> items, string searchText)
        {
            if (items == null || string.IsNullOrWhiteSpace(searchText))
                return items ?? new List<T>();
            var properties = typeof(T).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();
            return items.Where(item => properties.Any(p =>
            {
                var value = p.GetValue(item);
                if (value == null || (value is IEnumerable && !(value is string)))
                    return false;
                var text = value is bool b ? BooleanToYesNoText(b) : value.ToString();
                return text.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) >= 0;
            })).ToList();
        }

        /// <summary>Asks where to save the report and writes it there (ExportReportToExcel).</summary>
        protected async Task ExportReport(string title)
        {
            var dialog = new SaveFileDialog
            {
                FileName = string.IsNullOrEmpty(title) ? Title : title,
                Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                DefaultExt = ".xlsx"
            };
            if (dialog.ShowDialog() == true)
                await ExportReportToExcel(dialog.FileName);
        }
    }
}
