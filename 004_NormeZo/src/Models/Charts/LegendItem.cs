using System.Windows.Media;

namespace NormeZo.Models.Charts
{
    /// <summary>
    /// One part of a stacked bar, or one colour label of the stacked chart's legend.
    /// </summary>
    public class LegendItem
    {
        /// <summary>
        /// Legend name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Height of this part in the bar.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Color of this part and of its label.
        /// </summary>
        public Brush Color { get; set; }
    }
}
