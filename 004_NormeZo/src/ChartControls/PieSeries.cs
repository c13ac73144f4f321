namespace NormeZo.ChartControls
{
    /// <summary>
    /// One slice of a <see cref="PieChart"/>, sized by the sum of its values.
    /// </summary>
    public class PieSeries : Series
    {
        /// <summary>
        /// Writes the slice's value on the slice.
        /// </summary>
        public bool DataLabels { get; set; }
    }
}
