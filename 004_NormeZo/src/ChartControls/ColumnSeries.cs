namespace NormeZo.ChartControls
{
    /// <summary>
    /// Values drawn by a <see cref="CartesianChart"/> as columns, beside the columns of the other
    /// column series at the same position.
    /// </summary>
    public class ColumnSeries : Series
    {
    }
}
