using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SKGovernance.Services.Graphs;
using NormeZo.ChartControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.ChartCore
{
    /// <summary>
    /// A saved custom chart (widget) on a dashboard or analytics screen: its settings as an editable
    /// GraphContext, the resources and period it reads, and the series it draws. Edit, delete and
    /// maximize go to the hosting screen through ReportItemTypeMessage and its kin.
    /// </summary>
    public class ChartCoreViewModel : Screen
    {
        private bool isBusy;
        private bool hasItems = true;
        private bool isReadOnlyView;
        private GraphContext graphContext;
        private SeriesCollection seriesCollection;

        public ChartCoreViewModel(Guid parentId, GovernanceConfigPackage governanceConfig, IEventAggregator eventAggregator, List<SMResource> resources, Connection connection, bool isReadOnlyView)
        {
            ParentViewModelId = parentId;
            ViewModelId = Guid.NewGuid();
            GovernanceConfig = governanceConfig;
            EventAggregator = eventAggregator;
            // The hosting screens unsubscribe a chart when they drop it.
            EventAggregator?.Subscribe(this);
            Resources = resources;
            Connection = connection;
            IsReadOnlyView = isReadOnlyView;
            AuditFilter = new AuditFilter();
        }

        public Guid ParentViewModelId { get; set; }
        /// <summary>The saved chart's id once its settings are loaded (a new id before).</summary>
        public Guid ViewModelId { get; set; }
        public GovernanceConfigPackage GovernanceConfig { get; set; }
        public IEventAggregator EventAggregator { get; set; }
        public List<SMResource> Resources { get; set; }
        public Connection Connection { get; set; }
        /// <summary>The period and audit operations the chart reads, taken from its settings.</summary>
        public AuditFilter AuditFilter { get; set; }

        public GraphContext GraphContext { get => graphContext; set { graphContext = value; NotifyOfPropertyChange(() => GraphContext); } }
        public bool IsBusy { get => isBusy; set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); } }
        public bool HasItems { get => hasItems; set { hasItems = value; NotifyOfPropertyChange(() => HasItems); } }
        /// <summary>True where the chart is only shown (maximized, or previewed in a dialog): no edit or delete.</summary>
        public bool IsReadOnlyView { get => isReadOnlyView; set { isReadOnlyView = value; NotifyOfPropertyChange(() => IsReadOnlyView); } }
        public SeriesCollection SeriesCollection { get => seriesCollection; set { seriesCollection = value; NotifyOfPropertyChange(() => SeriesCollection); } }
        /// <summary>True when the chart's type is a pie kind (drawn as a doughnut), else it is drawn on axes.</summary>
        public bool IsPieChart { get => isPieChart; set { isPieChart = value; NotifyOfPropertyChange(() => IsPieChart); } }
        private bool isPieChart;

        /// <summary>The X axis labels of the drawn series (one per point).</summary>
        public List<string> Labels { get => labels; set { labels = value; NotifyOfPropertyChange(() => Labels); } }
        private List<string> labels = new List<string>();

        /// <summary>
        /// Takes the chart's settings, from the editable context when the caller holds one (the chart
        /// dialog), else from the saved information, and sets the chart's id, period and audit
        /// operations from them; then draws the series IGraphManager computes from the collected data
        /// of the chart's resources, as the chart's type (pie, line or bar kinds). HasItems is false
        /// when no point has a value.
        /// </summary>
        public async Task PrepareGraphItemsAndGenerateGraph(GraphContext context, GraphInformation graphInformation)
        {
            try
            {
                IsBusy = true;
                GraphContext = context ?? graphInformation?.ToGraphContext(Enumerable.Empty<DataGridHeader>(), Enumerable.Empty<FilterOperator>()) ?? new GraphContext();
                if (GraphContext.Id != Guid.Empty)
                    ViewModelId = GraphContext.Id;
                AuditFilter.DateFilter = GraphContext.DateFilter;
                AuditFilter.FromDateTime = GraphContext.FromDate;
                AuditFilter.ToDateTime = GraphContext.ToDate;
                AuditFilter.AuditOperations = GraphContext.AuditOperations;
                List<ActivityData> data;
                using (var graphManager = GovernanceConfig.GetInstance<IGraphManager>())
                    data = await graphManager.GetGraphDataAsync(context != null || graphInformation == null ? GraphContext.ToGraphInformation() : graphInformation, Resources ?? new List<SMResource>());
                Labels = data.FirstOrDefault()?.Activities.Select(a => a.Name).ToList() ?? new List<string>();
                IsPieChart = false;
                switch (GraphContext.WidgeType)
                {
                    case ChartControlType.Pie:
                    case ChartControlType.PieC:
                    case ChartControlType.PieChart:
                        SeriesCollection = (await ChartHelper.GenerateDoughnutGraph(data.Take(1).ToList())).Series;
                        IsPieChart = true;
                        break;
                    case ChartControlType.LineC:
                    case ChartControlType.Line:
                    case ChartControlType.Spline:
                    case ChartControlType.Area:
                    case ChartControlType.MultipleAxisXYScatter:
                        SeriesCollection = ChartHelper.GetMaxActivityDataCount(data) > 0 ? (await ChartHelper.GenerateLineSeriesGraph(data)).Series : null;
                        break;
                    case ChartControlType.StackedBar:
                        SeriesCollection = (await ChartHelper.GeneratStackChart(data)).Series;
                        break;
                    default:
                        SeriesCollection = (await ChartHelper.GeneratSeriesBarChart(data)).Series;
                        break;
                }
                HasItems = SeriesCollection?.Count > 0;
            }
            catch (Exception ex)
            {
                HasItems = false;
                GovernanceConfig?.Logger?.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>The chart's full grid: the hosting screen opens the grid of the chart's kind (ReportOn) for its resources and period.</summary>
        public void ViewAll()
        {
            EventAggregator?.PublishOnUIThread(new ViewAllMessage
            {
                ViewModel = ParentViewModelId,
                ChildViewModelId = ViewModelId,
                ReportItemType = ReportItemType.BasicLevel,
                ChartControlType = ChartControlType.Detail,
                ReportModule = GraphContext.ReportModule,
                GraphInformation = GraphContext,
                CustomChartName = GraphContext.Name,
                SelectedResources = Resources,
                SelectedDateFilter = AuditFilter.DateFilter,
                FromDate = AuditFilter.FromDateTime,
                ToDate = AuditFilter.ToDateTime
            });
        }

        /// <summary>The hosting screen shows the chart maximized (read-only while shown).</summary>
        public void Maximize()
        {
            EventAggregator?.PublishOnUIThread(new MaximizeViewMessage { ViewModelId = ParentViewModelId, MaximizeGraphViewModel = new MaximizeGraphViewModel(null, this) });
        }

        /// <summary>The hosting screen opens the chart dialog on the chart's settings.</summary>
        public void Edit()
        {
            EventAggregator?.PublishOnUIThread(new EditViewMessage { ViewModelId = ParentViewModelId, ChartCoreViewModel = this });
        }

        /// <summary>The hosting screen asks to confirm, then removes and deletes the saved chart.</summary>
        public void Delete()
        {
            EventAggregator?.PublishOnUIThread(new EditViewMessage { ViewModelId = ParentViewModelId, ChartCoreViewModel = this, CanDelete = true });
        }
    }
}
