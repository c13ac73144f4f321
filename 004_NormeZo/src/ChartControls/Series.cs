using NormeZo.ChartControls.Contracts;

namespace NormeZo.ChartControls
{
    /// <summary>
    /// A named row of values that a chart draws.
    /// </summary>
    public abstract class Series
    {
        /// <summary>
        /// Name shown in the legend and the tooltip. A series without a title is left out of the
        /// legend.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Values drawn; a series without values draws nothing.
        /// </summary>
        public IChartValues Values { get; set; }

        /// <summary>
        /// Y axis the values are scaled on: 0 is the left axis, 1 the right one.
        /// </summary>
        internal virtual int YAxisIndex => 0;
    }
}
