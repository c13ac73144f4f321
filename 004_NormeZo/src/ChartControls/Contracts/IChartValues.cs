using System.Collections;
using System.Collections.Generic;

namespace NormeZo.ChartControls.Contracts
{
    /// <summary>
    /// Values of a series, whatever their item type, as the numbers a chart plots.
    /// </summary>
    public interface IChartValues : IEnumerable
    {
        /// <summary>
        /// One number per value, in order.
        /// </summary>
        IEnumerable<double> GetPlotValues();
    }
}
