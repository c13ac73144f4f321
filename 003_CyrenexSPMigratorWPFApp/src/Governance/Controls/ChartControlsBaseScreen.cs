using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages;
using NormeZo.ChartControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Base of the built-in governance widgets (doughnut, grid, recent-activity wizard): one report
    /// type over the chosen resources, with its own date filter, busy/empty state, ellipsis menu and
    /// the view-all message that opens the full grid on the parent screen.
    /// </summary>
    public abstract class ChartControlsBaseScreen : Screen, IHandle<CloseEllipseButtonMessage>
    {
        protected IGovernanceBaseFactory GovernanceBaseFactory;

        private bool isBusy;
        private bool hasItems = true;
        private string title;
        private string noItemsFoundMsg;
        private bool isEllipsesButtonChecked;
        private bool isReadOnlyView;
        private DateFilter selectedDateFilter;
        private DateTime? fromDate;
        private DateTime? toDate;
        private List<DateFilter> dateFilters;
        private Visibility dateFilterVisibility = Visibility.Visible;
        private SeriesCollection seriesCollection;
        private IUserAnalytics userAnalytics;
        private ISecurityAnalytics securityAnalytics;
        private IDocumentsAnalytics documentAnalytics;
        private ISharingAnalytics sharingAnalytics;

        protected ChartControlsBaseScreen(Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, List<SMResource> sMResources, ReportModule reportModule, Connection connection = null)
        {
            ParentViewModelId = parentId;
            ViewModelId = Guid.NewGuid();
            GovernanceBaseFactory = governanceBaseFactory;
            GovernanceConfig = governanceBaseFactory.GovernanceConfigPackage;
            EventAggregator = eventAggregator;
            // Subscribed so the parent can close this widget's ellipsis menu; the screens that drop
            // a widget unsubscribe it.
            EventAggregator?.Subscribe(this);
            SMResources = sMResources;
            ReportModule = reportModule;
            Connection = connection;
            AuditFilter = new AuditFilter();
            DateFilters = Enum.GetValues(typeof(DateFilter)).Cast<DateFilter>().Distinct().ToList();
        }

        public Guid ParentViewModelId { get; set; }
        public Guid ViewModelId { get; set; }
        protected GovernanceConfigPackage GovernanceConfig { get; set; }
        public IEventAggregator EventAggregator { get; set; }
        public List<SMResource> SMResources { get; set; }
        public ReportModule ReportModule { get; set; }
        public Connection Connection { get; set; }
        public ReportItemType SelectedReportItemType { get; set; }
        /// <summary>The filter the widget's queries read; FillAuditFilter copies the date selection into it.</summary>
        public AuditFilter AuditFilter { get; set; }
        /// <summary>Set while the date filter is pushed in code, so DateFilterChanged does not reload.</summary>
        public bool IsLoadedManually { get; set; }
        /// <summary>What a click on a chart point does (the doughnut's click-through to view all).</summary>
        public ICommand ChartClick { get; set; }

        public IUserAnalytics UserAnalytics
        {
            get => userAnalytics ?? (userAnalytics = GovernanceBaseFactory.GetInstance<IUserAnalytics>());
            set => userAnalytics = value;
        }
        public ISecurityAnalytics SecurityAnalytics
        {
            get => securityAnalytics ?? (securityAnalytics = GovernanceBaseFactory.GetInstance<ISecurityAnalytics>());
            set => securityAnalytics = value;
        }
        public ISharingAnalytics SharingAnalytics
        {
            get => sharingAnalytics ?? (sharingAnalytics = GovernanceBaseFactory.GetInstance<ISharingAnalytics>());
            set => sharingAnalytics = value;
        }
        public IDocumentsAnalytics DocumentAnalytics
        {
            get => documentAnalytics ?? (documentAnalytics = GovernanceBaseFactory.GetInstance<IDocumentsAnalytics>());
            set => documentAnalytics = value;
        }

        public bool IsBusy { get => isBusy; set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); } }
        public bool HasItems { get => hasItems; set { hasItems = value; NotifyOfPropertyChange(() => HasItems); } }
        public string Title { get => title; set { title = value; NotifyOfPropertyChange(() => Title); } }
        public string NoItemsFoundMsg { get => noItemsFoundMsg; set { noItemsFoundMsg = value; NotifyOfPropertyChange(() => NoItemsFoundMsg); } }
        public bool IsEllipsesButtonChecked { get => isEllipsesButtonChecked; set { isEllipsesButtonChecked = value; NotifyOfPropertyChange(() => IsEllipsesButtonChecked); } }
        /// <summary>True while the widget is shown maximized, where its edit actions are hidden.</summary>
        public bool IsReadOnlyView { get => isReadOnlyView; set { isReadOnlyView = value; NotifyOfPropertyChange(() => IsReadOnlyView); } }
        public DateFilter SelectedDateFilter { get => selectedDateFilter; set { selectedDateFilter = value; NotifyOfPropertyChange(() => SelectedDateFilter); } }
        public DateTime? FromDate { get => fromDate; set { fromDate = value; NotifyOfPropertyChange(() => FromDate); } }
        public DateTime? ToDate { get => toDate; set { toDate = value; NotifyOfPropertyChange(() => ToDate); } }
        public List<DateFilter> DateFilters { get => dateFilters; set { dateFilters = value; NotifyOfPropertyChange(() => DateFilters); } }
        public Visibility DateFilterVisibility { get => dateFilterVisibility; set { dateFilterVisibility = value; NotifyOfPropertyChange(() => DateFilterVisibility); } }
        public SeriesCollection SeriesCollection { get => seriesCollection; set { seriesCollection = value; NotifyOfPropertyChange(() => SeriesCollection); } }

        /// <summary>Reloads the widget with the current resources and date filter.</summary>
        public virtual void RefreshReport() { }

        /// <summary>
        /// Takes the parent's period (preset, or a custom range with its dates); with no filter the
        /// widget starts on the last 30 days, as the analytics screens do.
        /// </summary>
        protected void InitializeDateFilter(AuditFilter auditFilter)
        {
            if (auditFilter != null)
            {
                SelectedDateFilter = auditFilter.DateFilter;
                FromDate = auditFilter.FromDateTime;
                ToDate = auditFilter.ToDateTime;
            }
            else
            {
                SelectedDateFilter = DateFilter.Last30Days;
            }
        }

        /// <summary>
        /// Copies the date selection into AuditFilter. Only a custom range (CustomDateRange, or None
        /// on the activity search) carries the picked dates; presets clear them.
        /// </summary>
        protected void FillAuditFilter()
        {
            AuditFilter.DateFilter = SelectedDateFilter;
            bool isCustomRange = SelectedDateFilter == DateFilter.CustomDateRange || SelectedDateFilter == DateFilter.None;
            AuditFilter.FromDateTime = isCustomRange ? FromDate : null;
            AuditFilter.ToDateTime = isCustomRange ? ToDate : null;
        }

        /// <summary>The export's title: the widget's title, or the report type's description before one is set.</summary>
        protected string GetNameByReportItemType()
        {
            return string.IsNullOrEmpty(Title) ? SelectedReportItemType.GetEnumDescription() : Title;
        }

        /// <summary>
        /// Asks the parent screen to open this report as a full grid, pre-filtered on the clicked
        /// value (e.g. a doughnut segment's title), with this widget's resources and dates.
        /// </summary>
        protected void PublishViewAllMessage(ChartControlType chartControlType, string filterText = null)
        {
            EventAggregator?.PublishOnUIThread(new ViewAllMessage
            {
                ViewModel = ParentViewModelId,
                ChildViewModelId = ViewModelId,
                ChartControlType = chartControlType,
                ReportItemType = SelectedReportItemType,
                ReportModule = ReportModule,
                SelectedResources = SMResources,
                SelectedDateFilter = SelectedDateFilter,
                FromDate = FromDate,
                ToDate = ToDate,
                FilterText = filterText,
                CanExportData = true
            });
        }

        /// <summary>The parent screen shows the widget maximized (read-only while shown).</summary>
        public void Maximize()
        {
            EventAggregator?.PublishOnUIThread(new MaximizeViewMessage { ViewModelId = ParentViewModelId, MaximizeGraphViewModel = new MaximizeGraphViewModel(this, null) });
        }

        /// <summary>The parent closes every open ellipsis menu of its widgets (e.g. when the user scrolls).</summary>
        public void Handle(CloseEllipseButtonMessage message)
        {
            if (message != null && message.ViewModelId == ParentViewModelId)
                IsEllipsesButtonChecked = false;
        }
    }
}
