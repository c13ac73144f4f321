using NormeZo.ChartControls.Contracts;
using NormeZo.ChartControls.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace NormeZo.ChartControls
{
    /// <summary>
    /// Values of a series. Adding or removing values redraws the chart that shows the series.
    /// Items are numbers (decimal, double, int ...) or <see cref="ObservableValue"/>s.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }

        public IEnumerable<double> GetPlotValues()
        {
            return this.Select(item => item is ObservableValue observable
                ? (double)observable.Value
                : Convert.ToDouble(item, CultureInfo.InvariantCulture));
        }
    }
}
