namespace NormeZo.ChartControls
{
    /// <summary>
    /// One drawn value: handed to DataClickCommand when clicked and to the tooltip when hovered.
    /// </summary>
    public class ChartPoint
    {
        /// <summary>
        /// The series the value belongs to.
        /// </summary>
        public Series SeriesView { get; set; }

        /// <summary>
        /// Position of the value in its series.
        /// </summary>
        public int Key { get; set; }

        /// <summary>
        /// The plotted value; for a pie slice, the sum of its series' values.
        /// </summary>
        public double Value { get; set; }
    }
}
