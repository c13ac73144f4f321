using System.Windows.Media;

namespace NormeZo.PieControls
{
    /// <summary>
    /// One segment of a pie: its name, colour and size.
    /// </summary>
    public class PieSegment
    {
        /// <summary>
        /// Segment name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Colour the segment is drawn in.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Size of the segment; segments share the pie in proportion to their values.
        /// </summary>
        public double Value { get; set; }
    }
}
