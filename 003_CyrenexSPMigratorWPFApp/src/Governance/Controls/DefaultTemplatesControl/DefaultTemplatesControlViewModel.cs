/*
 * Builds a gallery of chart previews for choosing a widget template and reports the user's actions
 * through the event aggregator. While IsBusy is raised, GenerateCharts renders a fixed
 * new-template preview first and then one preview for each supplied GraphInformation, keyed by its
 * Id. Selecting an item publishes EmprtyChartCoreMsg, and proceeding publishes ProceedNextMsg.
 * Both carry ViewModelId, so the receiver can tell which gallery sent them.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.DefaultTemplatesControl
{
    public class DefaultTemplatesControlViewModel : Screen
    {
        private IEventAggregator _eventAggregator;
        private GovernanceConfigPackage _governanceConfigPackage;
        private GridChartControlViewModel gridChartControlViewModel;
        private BindableCollection<GraphItem> graphItems;
        private bool isBusy;
        private GraphItem selectedGraphItem;


        public GridChartControlViewModel GridChartControlViewModel
        {
            get { return gridChartControlViewModel; }
            set { gridChartControlViewModel = value; NotifyOfPropertyChange(() => GridChartControlViewModel); }
        }

        public BindableCollection<GraphItem> GraphItems
        {
            get { return graphItems; }
            set { graphItems = value; NotifyOfPropertyChange(() => GraphItems); }
        }
        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); }
        }
        public GraphItem SelectedGraphItem
        {
            get { return selectedGraphItem; }
            set { selectedGraphItem = value; NotifyOfPropertyChange(() => SelectedGraphItem); }
        }
        protected Guid ViewModelId { get; set; }

        public DefaultTemplatesControlViewModel(Guid guid, IEventAggregator eventAggregator, GovernanceConfigPackage governanceConfigPackage)
        {
            ViewModelId = guid;
            _eventAggregator = eventAggregator;
            _governanceConfigPackage = governanceConfigPackage;
            GraphItems = new BindableCollection<GraphItem>();
        }

        /// <summary>
        /// Graphs are generated one after another into a local list, which is added to GraphItems
        /// only after every graph is done. If any GenerateGraph throws, nothing is added, the
        /// exception is logged and finally still resets IsBusy. GraphItems is never cleared, so a
        /// second call appends another new-template item and another set of previews.
        /// </summary>
        public async Task GenerateCharts(List<GraphInformation> graphInformations)
        {
            try
            {
                IsBusy = true;
                List<GraphItem> items = new();
                var newTemplateScreen = new MockChartCore.MockChartControlViewModel(Guid.Empty, _governanceConfigPackage, _eventAggregator)
                { IsNewTemplate = true, GraphContext = new GraphContext() { WidgeType = ChartControlType.New } };
                await newTemplateScreen.GenerateGraph();
                // Only this entry is flagged IsFirstItem, and it gets a fresh random ID.
                items.Add(new GraphItem { Screen = newTemplateScreen, ID = Guid.NewGuid(),IsFirstItem=true });
                foreach (var graphInformation in graphInformations)
                {
                    MockChartCore.MockChartControlViewModel graphCore = new MockChartCore.MockChartControlViewModel(Guid.Empty, _governanceConfigPackage, _eventAggregator);
                    // Empty header and filter lists are passed, so the context comes from
                    // GraphInformation with no headers or filters.
                    graphCore.GraphContext = ModelHelper.ToGraphContext(graphInformation, new List<DataGridHeader>(), new List<FilterOperator>());
                    // Copying the source Id here makes the item's ID equal to GraphInformation.Id;
                    // an input with Id X yields a GraphItem with ID X.
                    graphCore.ViewModelId = graphInformation.Id;
                    await graphCore.GenerateGraph();
                    if (graphCore != null)
                    {
                        items.Add(new GraphItem { Screen = graphCore, ID = graphCore.ViewModelId });
                    }
                }
                GraphItems.AddRange(items);
            }
            catch (Exception ex) { _governanceConfigPackage.Logger.LogException(ex, ""); }
            finally { IsBusy = false; }

        }
        public void GraphItemSelectionChanged()
        {
            _eventAggregator.PublishOnUIThread(new EmprtyChartCoreMsg() { ViewModelId = this.ViewModelId });
        }
        public void ProceedToNxtScreen()
        {
            _eventAggregator.PublishOnUIThread(new ProceedNextMsg() { ViewModelId = ViewModelId, CurrentScreenName = "WidgetType" });
        }
    }
    /// <summary>
    /// Message carriers whose receivers match them by ViewModelId.
    /// </summary>
    public class EmprtyChartCoreMsg
    {
        public Guid ViewModelId { get; set; }
    }
    public class ProceedNextMsg
    {
        public Guid ViewModelId { get; set; }
        public string CurrentScreenName { get; set; }
    }
}
