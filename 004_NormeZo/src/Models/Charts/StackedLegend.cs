using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace NormeZo.Models.Charts
{
    /// <summary>
    /// One bar of a stacked bar chart, made of its LegendItems.
    /// </summary>
    public class StackedLegend
    {
        /// <summary>
        /// The chart finds a bar's position by Id, so each new bar gets its own.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Name written under the bar.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value written above the bar.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Colour mark under the bar when the chart shows colours on the x-axis.
        /// </summary>
        public Brush Color { get; set; }

        /// <summary>
        /// Parts of the bar, drawn in order.
        /// </summary>
        public List<LegendItem> LegendItems { get; set; } = new List<LegendItem>();

        /// <summary>
        /// Single tooltip text; when empty, Tooltips is shown instead.
        /// </summary>
        public string Tooltip { get; set; }

        public List<KeyValuePair<string, string>> Tooltips { get; set; }
    }
}
