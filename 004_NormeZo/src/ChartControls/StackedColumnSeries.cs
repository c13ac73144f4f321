namespace NormeZo.ChartControls
{
    /// <summary>
    /// Values drawn by a <see cref="CartesianChart"/> as parts of one column per position, stacked
    /// on the parts of the stacked series before it that scale on the same axis.
    /// </summary>
    public class StackedColumnSeries : Series
    {
        /// <summary>
        /// Y axis the stack is scaled on: 0 is the left axis, 1 the right one.
        /// </summary>
        public int ScalesYAt { get; set; }

        internal override int YAxisIndex => ScalesYAt;
    }
}
