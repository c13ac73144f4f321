using System.Collections.Generic;

namespace NormeZo.ChartControls.Helpers
{
    /// <summary>
    /// What a chart hands its tooltip: the points under the mouse.
    /// </summary>
    public class TooltipData
    {
        /// <summary>
        /// The hovered point alone, or every series' point at the hovered position (see
        /// <see cref="TooltipSelectionMode"/>).
        /// </summary>
        public List<ChartPoint> Points { get; set; } = new List<ChartPoint>();
    }
}
