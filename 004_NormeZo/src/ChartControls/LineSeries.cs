using System.Windows.Media;

namespace NormeZo.ChartControls
{
    /// <summary>
    /// Values drawn by a <see cref="CartesianChart"/> as a line through one point per position.
    /// </summary>
    public class LineSeries : Series
    {
        /// <summary>
        /// 0 draws straight segments; up to 1 draws ever rounder curves between the points.
        /// </summary>
        public double LineSmoothness { get; set; }

        /// <summary>
        /// Brush of the area under the line; null or a transparent brush leaves it empty.
        /// </summary>
        public Brush Fill { get; set; }

        /// <summary>
        /// Y axis the line is scaled on: 0 is the left axis, 1 the right one.
        /// </summary>
        public int ScalesYAt { get; set; }

        internal override int YAxisIndex => ScalesYAt;
    }
}
