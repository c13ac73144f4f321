using NormeZo.ChartControls.Helpers;

namespace NormeZo.ChartControls.Contracts
{
    /// <summary>
    /// A tooltip a chart fills in: when the mouse enters a slice, column or point, the chart sets
    /// SelectionMode and then Data, and shows the tooltip as its content.
    /// </summary>
    public interface IChartTooltip
    {
        /// <summary>
        /// Points under the mouse.
        /// </summary>
        TooltipData Data { get; set; }

        /// <summary>
        /// How the chart picked the points in Data.
        /// </summary>
        TooltipSelectionMode? SelectionMode { get; set; }
    }
}
