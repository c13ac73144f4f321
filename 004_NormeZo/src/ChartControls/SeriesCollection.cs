using System.Collections.ObjectModel;

namespace NormeZo.ChartControls
{
    /// <summary>
    /// The series a chart draws, in order. A series' position sets its colour, so adding or
    /// removing a series redraws the chart.
    /// </summary>
    public class SeriesCollection : ObservableCollection<Series>
    {
    }
}
