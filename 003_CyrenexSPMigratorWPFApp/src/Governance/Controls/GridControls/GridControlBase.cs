using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Base of the governance grid reports: one report type over the chosen resources, shown as a
    /// compact widget or, in view-all mode, as the full grid with search, column choice and export.
    /// </summary>
    public abstract partial class GridControlBase : Screen
    {
        private bool isBusy;
        private bool hasItems = true;
        private string title;
        private string searchText;
        private bool isSearchEnabled;
        private ICollectionView items;
        private BindableCollection<DataGridHeader> dataGridColumnNames;
        private List<DataGridHeader> dataGridColumnOrders;
        private List<string> selectedColumnNames;
        private List<DateFilter> dateFilters;
        private Visibility dateFilterVisibility = Visibility.Visible;
        private BindableCollection<GovernanceViewFilter> viewFilters = new BindableCollection<GovernanceViewFilter>();
        private bool isFilterApplied;

        /// <summary>Page index before a search, restored when the search closes.</summary>
        protected int _tempPageIndex = 1;

        protected GridControlBase(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, SPMigrator.Helper.Common.Connection connection)
        {
            ParentViewModelId = parentId;
            ViewModelId = Guid.NewGuid();
            GoverananceConfig = goverananceConfig;
            EventAggregator = eventAggregator;
            ReportItemType = reportItemType;
            ReportModule = reportsModule;
            SMResources = smResources;
            Connection = connection;
            AuditFilter = new AuditFilter();
            GridSettings = new GridSettings { PageIndex = 1 };
            DateFilters = Enum.GetValues(typeof(DateFilter)).Cast<DateFilter>().ToList();
        }

        public Guid ParentViewModelId { get; set; }
        public Guid ViewModelId { get; set; }
        protected GovernanceConfigPackage GoverananceConfig { get; set; }
        public IEventAggregator EventAggregator { get; set; }
        public ReportItemType ReportItemType { get; set; }
        public ReportModule ReportModule { get; set; }
        public List<SMResource> SMResources { get; set; }
        public SPMigrator.Helper.Common.Connection Connection { get; set; }
        public AuditFilter AuditFilter { get; set; }
        public GridSettings GridSettings { get; set; }
        public GraphContext GraphContext { get; set; }

        /// <summary>True for the full grid (view all), false for the dashboard widget.</summary>
        public bool IsViewAll { get; set; }
        /// <summary>Set while a parent pushes its date filter, so DateFilterChanged does not reload.</summary>
        public bool IsLoadedManually { get; set; }
        public DateFilter SelectedDateFilter { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        /// <summary>The chart value the view-all grid was opened from (pre-filters the rows).</summary>
        public string ViewFilterText { get; set; }
        /// <summary>The chart series (legend) the view-all grid was opened from.</summary>
        public string ActivityText { get; set; }

        public bool IsBusy { get => isBusy; set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); } }
        public bool HasItems { get => hasItems; set { hasItems = value; NotifyOfPropertyChange(() => HasItems); } }
        public string Title { get => title; set { title = value; NotifyOfPropertyChange(() => Title); } }
        public string SearchText { get => searchText; set { searchText = value; NotifyOfPropertyChange(() => SearchText); } }
        public bool IsSearchEnabled { get => isSearchEnabled; set { isSearchEnabled = value; NotifyOfPropertyChange(() => IsSearchEnabled); } }
        public ICollectionView Items { get => items; set { items = value; NotifyOfPropertyChange(() => Items); } }
        public BindableCollection<DataGridHeader> DataGridColumnNames { get => dataGridColumnNames; set { dataGridColumnNames = value; NotifyOfPropertyChange(() => DataGridColumnNames); } }
        public List<DataGridHeader> DataGridColumnOrders { get => dataGridColumnOrders; set { dataGridColumnOrders = value; NotifyOfPropertyChange(() => DataGridColumnOrders); } }
        public List<string> SelectedColumnNames { get => selectedColumnNames; set { selectedColumnNames = value; NotifyOfPropertyChange(() => SelectedColumnNames); } }
        public List<DateFilter> DateFilters { get => dateFilters; set { dateFilters = value; NotifyOfPropertyChange(() => DateFilters); } }
        public Visibility DateFilterVisibility { get => dateFilterVisibility; set { dateFilterVisibility = value; NotifyOfPropertyChange(() => DateFilterVisibility); } }
        public BindableCollection<GovernanceViewFilter> ViewFilters { get => viewFilters; set { viewFilters = value; NotifyOfPropertyChange(() => ViewFilters); } }
        public bool IsFilterApplied { get => isFilterApplied; set { isFilterApplied = value; NotifyOfPropertyChange(() => IsFilterApplied); } }

        /// <summary>Loads the full (view-all) grid for ReportItemType.</summary>
        public abstract Task GenerateControlsAsync();
        /// <summary>Loads the dashboard widget for a report type; grids without a widget form load nothing here.</summary>
        public virtual void GenerateChartControl(ReportItemType reportItemType) { }
        public abstract void RefreshReport();
        public abstract Task ExportReportToExcel(string fileName);
        /// <summary>Loads the report with the given filter and exports it; grids without an export keep this no-op.</summary>
        public virtual Task StartExportingGraphData(AuditFilter auditFilter, string title = null) => Task.CompletedTask;

        /// <summary>A search matches a column only while it is shown in the grid.</summary>
        protected bool IsColumAvailable(string columnName)
        {
            return !string.IsNullOrEmpty(columnName) && SelectedColumnNames != null
                && SelectedColumnNames.Any(s => string.Equals(s, columnName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>The grid shows flags as Yes/No, so searches compare against that text.</summary>
        protected static string BooleanToYesNoText(bool value) => value ? "Yes" : "No";

        /// <summary>The names of the columns ticked in the column chooser (the Select All row excluded).</summary>
        protected IEnumerable<string> GetSelectedColumnNames()
        {
            return (DataGridColumnNames ?? Enumerable.Empty<DataGridHeader>())
                .Where(s => s.IsSelected && !string.Equals(s.Name, Constant.SelectAll, StringComparison.InvariantCultureIgnoreCase))
                .Select(s => s.Name);
        }

        /// <summary>The export file path: ".xlsx" is added when the chosen name lacks it.</summary>
        protected static string GetExcelPath(string fileName)
        {
            return fileName.EndsWith(".xlsx", StringComparison.InvariantCultureIgnoreCase) ? fileName : fileName + ".xlsx";
        }

        /// <summary>Asks the parent screen to open this report as a full grid with the current filters.</summary>
        protected void PublishViewAllMessage(ChartControlType chartControlType)
        {
            EventAggregator.PublishOnUIThread(new Models.Messages.ViewAllMessage
            {
                ViewModel = ParentViewModelId,
                ChildViewModelId = ViewModelId,
                ChartControlType = chartControlType,
                ReportItemType = ReportItemType,
                ReportModule = ReportModule,
                GridControlBase = this,
                SelectedResources = SMResources,
                SelectedDateFilter = SelectedDateFilter,
                FromDate = FromDate,
                ToDate = ToDate,
                GraphInformation = GraphContext,
                CanExportData = true
            });
        }
    }
}
