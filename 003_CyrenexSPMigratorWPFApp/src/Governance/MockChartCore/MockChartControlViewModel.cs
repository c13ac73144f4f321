using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using NormeZo.ChartControls;
using NormeZo.ChartControls.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.MockChartCore
{
    /// <summary>
    /// A preview tile of the chart template gallery: the template's chart type drawn over fixed
    /// sample values (no collected data is read), so a user sees the shape before choosing it. The
    /// "new template" tile (IsNewTemplate) draws nothing.
    /// </summary>
    public class MockChartControlViewModel : Screen
    {
        /// <summary>The sample points every preview draws, one per month.</summary>
        private static readonly (string Label, int Value)[] SampleValues = { ("Jan", 12), ("Feb", 19), ("Mar", 8), ("Apr", 15), ("May", 22) };

        private bool isBusy;
        private bool hasItems;
        private GraphContext graphContext;
        private SeriesCollection seriesCollection;

        public MockChartControlViewModel(Guid parentId, GovernanceConfigPackage governanceConfig, IEventAggregator eventAggregator)
        {
            ParentViewModelId = parentId;
            ViewModelId = Guid.NewGuid();
            GovernanceConfig = governanceConfig;
            EventAggregator = eventAggregator;
        }

        public Guid ParentViewModelId { get; set; }
        /// <summary>The template's id (the gallery item's id).</summary>
        public Guid ViewModelId { get; set; }
        public GovernanceConfigPackage GovernanceConfig { get; set; }
        public IEventAggregator EventAggregator { get; set; }
        /// <summary>The blank tile that starts a new chart.</summary>
        public bool IsNewTemplate { get; set; }

        public GraphContext GraphContext { get => graphContext; set { graphContext = value; NotifyOfPropertyChange(() => GraphContext); } }
        public bool IsBusy { get => isBusy; set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); } }
        public bool HasItems { get => hasItems; set { hasItems = value; NotifyOfPropertyChange(() => HasItems); } }
        public SeriesCollection SeriesCollection { get => seriesCollection; set { seriesCollection = value; NotifyOfPropertyChange(() => SeriesCollection); } }
        /// <summary>True for the pie previews (drawn as a doughnut); the others are drawn on axes.</summary>
        public bool IsPieChart { get => isPieChart; set { isPieChart = value; NotifyOfPropertyChange(() => IsPieChart); } }
        private bool isPieChart;
        /// <summary>The sample points' labels (the X axis of the bar and line previews).</summary>
        public List<string> Labels { get; } = SampleValues.Select(v => v.Label).ToList();

        /// <summary>Draws the sample values as the template's chart type.</summary>
        public Task GenerateGraph()
        {
            try
            {
                IsBusy = true;
                var series = new SeriesCollection();
                if (!IsNewTemplate && GraphContext != null)
                {
                    var title = string.IsNullOrEmpty(GraphContext.Name) ? GraphContext.WidgeType.ToString() : GraphContext.Name;
                    switch (GraphContext.WidgeType)
                    {
                        case ChartControlType.Pie:
                        case ChartControlType.PieC:
                            foreach (var (label, value) in SampleValues)
                                series.Add(new PieSeries { Title = label, Values = new ChartValues<ObservableValue> { new ObservableValue(value) }, DataLabels = true });
                            IsPieChart = true;
                            break;
                        case ChartControlType.LineC:
                        case ChartControlType.Spline:
                        case ChartControlType.Area:
                        case ChartControlType.MultipleAxisXYScatter:
                            series.Add(new LineSeries { Title = title, Values = SampleChartValues(), LineSmoothness = GraphContext.WidgeType == ChartControlType.LineC ? 0 : 1 });
                            break;
                        case ChartControlType.New:
                            break;
                        default:
                            series.Add(new ColumnSeries { Title = title, Values = SampleChartValues() });
                            break;
                    }
                }
                SeriesCollection = series;
                HasItems = series.Count > 0;
            }
            finally
            {
                IsBusy = false;
            }
            return Task.CompletedTask;
        }

        private static ChartValues<ObservableValue> SampleChartValues()
        {
            return new ChartValues<ObservableValue>(SampleValues.Select(v => new ObservableValue(v.Value)));
        }
    }
}
