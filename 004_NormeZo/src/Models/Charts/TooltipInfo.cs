using System.Windows.Media;

namespace NormeZo.Models.Charts
{
    /// <summary>
    /// One line of a chart tooltip: the series name, its value as shown, and the series colour.
    /// </summary>
    public class TooltipInfo
    {
        public string Content { get; set; }

        public string Value { get; set; }

        public Brush Color { get; set; }
    }
}
