using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Models
{
    /// <summary>
    /// One entry of a report's category filter: the category (a warning or error kind) and the
    /// colour its rows and legend use.
    /// </summary>
    public class FilterByCategory<T>
    {
        public T Name { get; set; }
        public Brush Color { get; set; }
    }
}
