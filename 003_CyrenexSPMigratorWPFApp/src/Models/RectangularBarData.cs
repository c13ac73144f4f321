using Cyrenex.SPMigrator.SKModels;
using System.Collections.Generic;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Models
{
    /// <summary>
    /// Describes one bar in a bar display: a label, a numeric value and a brush. It offers a single
    /// tooltip string and also a list of key/value tooltip pairs.
    /// </summary>
    public class RectangularBarData
    {
        public string Name { get; set; }
        public double Value { get; set; }
        public Brush Color { get; set; }
        public ActionType ActionType { get; set; }
        public string Tooltip { get; set; }

        public List<KeyValuePair<string, string>> Tooltips { get; set; }
    }
}
