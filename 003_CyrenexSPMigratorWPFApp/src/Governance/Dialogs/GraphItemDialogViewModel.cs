using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.ChartCore;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.DefaultTemplatesControl;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// The add/edit chart dialog of the dashboard (AddGraphItem, and a saved chart's edit): the
    /// chart's settings as a GraphContext held by ChartCoreViewModel, picked from the template gallery
    /// (DefaultTemplatesControlViewModel) or designed (its "new chart" tile) for a new chart, with its name and, for a custom module,
    /// the module's name and description. Save closes it with Ok; the caller stores the chart.
    /// </summary>
    public class GraphItemDialogViewModel : DialogBase, IHandle<ProceedNextMsg>, IHandle<EmprtyChartCoreMsg>
    {
        private string graphName;
        private string moduleName;
        private string moduleDescription;
        private CustomChartScreen currentScreen = CustomChartScreen.WidgetType;

        public GraphItemDialogViewModel(IEventAggregator eventAggregator, GovernanceConfigPackage governanceConfig, Guid parentId, List<SMResource> resources, Connection connection, AuditFilter auditFilter)
        {
            EventAggregator = eventAggregator;
            EventAggregator?.Subscribe(this);
            GovernanceConfig = governanceConfig;
            ParentViewModelId = parentId;
            ChartCoreViewModel = new ChartCoreViewModel(parentId, governanceConfig, null, resources, connection, true);
            if (auditFilter != null) ChartCoreViewModel.AuditFilter = auditFilter;
            Templates = new DefaultTemplatesControlViewModel(ViewModelId, eventAggregator, governanceConfig);
            PopupTitle = "Chart";
        }

        public ChartCoreViewModel ChartCoreViewModel { get; }

        public DefaultTemplatesControlViewModel Templates { get; }

        public string GraphName { get => graphName; set { graphName = value; NotifyOfPropertyChange(() => GraphName); NotifyOfPropertyChange(() => CanSave); } }

        /// <summary>The custom module's name and description (a GovCustomRepo chart makes the module when first saved).</summary>
        public string ModuleName { get => moduleName; set { moduleName = value; NotifyOfPropertyChange(() => ModuleName); } }
        public string ModuleDescription { get => moduleDescription; set { moduleDescription = value; NotifyOfPropertyChange(() => ModuleDescription); } }

        public CustomChartScreen CurrentScreen { get => currentScreen; set { currentScreen = value; NotifyOfPropertyChange(() => CurrentScreen); } }

        /// <summary>
        /// A new chart (no context) starts on the template gallery in the given module; an edited one
        /// starts on its details with a copy of its settings, so Cancel leaves the shown chart as it was.
        /// </summary>
        public async void InitializeItems(ReportModule reportModule, GraphContext graphContext)
        {
            try
            {
                IsBusy = true;
                if (graphContext == null)
                {
                    ChartCoreViewModel.GraphContext = new GraphContext { Id = Guid.NewGuid(), ReportModule = reportModule, DateFilter = ChartCoreViewModel.AuditFilter.DateFilter };
                    CurrentScreen = CustomChartScreen.WidgetType;
                    await Templates.GenerateCharts(ModelHelper.GetAllTemplates());
                }
                else
                {
                    await ChartCoreViewModel.PrepareGraphItemsAndGenerateGraph(null, graphContext.ToGraphInformation());
                    GraphName = graphContext.Name;
                    CurrentScreen = CustomChartScreen.Details;
                }
            }
            catch (Exception ex)
            {
                GovernanceConfig?.Logger?.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The gallery's Next: the picked template's settings become the new chart's (its own id and
        /// module kept); with the "new chart" tile (or none) picked, the chart is designed first.
        /// </summary>
        public async void Handle(ProceedNextMsg message)
        {
            if (message?.ViewModelId != ViewModelId) return;
            var template = (Templates.SelectedGraphItem?.Screen as MockChartCore.MockChartControlViewModel)?.GraphContext;
            if (template != null && template.WidgeType != ChartControlType.New)
            {
                var information = template.ToGraphInformation();
                information.Id = ChartCoreViewModel.GraphContext.Id;
                information.ReportModule = ChartCoreViewModel.GraphContext.ReportModule;
                await ChartCoreViewModel.PrepareGraphItemsAndGenerateGraph(null, information);
                GraphName = template.Name;
                CurrentScreen = CustomChartScreen.Details;
            }
            else
                CurrentScreen = CustomChartScreen.WidgetDesign;
        }

        /// <summary>What a designed chart can report on (its View all opens the grid of that kind).</summary>
        public List<SPItemType> ReportOnTypes { get; } = Enum.GetValues(typeof(SPItemType)).Cast<SPItemType>().Where(t => t != SPItemType.SPValid).ToList();

        /// <summary>The chart types a designed chart can be drawn as.</summary>
        public List<ChartControlType> WidgetTypes { get; } = new List<ChartControlType> { ChartControlType.Bar, ChartControlType.Column, ChartControlType.StackedBar, ChartControlType.Line, ChartControlType.Spline, ChartControlType.Area, ChartControlType.Pie };

        /// <summary>The design step's Next: the chart is drawn from the settings chosen, then named.</summary>
        public async void DrawDesignedChart()
        {
            await ChartCoreViewModel.PrepareGraphItemsAndGenerateGraph(ChartCoreViewModel.GraphContext, null);
            CurrentScreen = CustomChartScreen.Details;
        }

        /// <summary>A new pick in the gallery: the chart drawn from the last pick is emptied until Next draws the new one.</summary>
        public void Handle(EmprtyChartCoreMsg message)
        {
            if (message?.ViewModelId != ViewModelId) return;
            ChartCoreViewModel.SeriesCollection = null;
            ChartCoreViewModel.Labels = new List<string>();
        }

        public bool CanSave => !string.IsNullOrWhiteSpace(GraphName);

        public void Save()
        {
            ChartCoreViewModel.GraphContext.Name = GraphName;
            EventAggregator?.Unsubscribe(this);
            Proceed(ChartCoreViewModel.GraphContext);
        }

        public override void Close()
        {
            EventAggregator?.Unsubscribe(this);
            base.Close();
        }
    }
}
