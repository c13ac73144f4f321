// Stand-in for GongSolutions.Wpf.DragDrop.Utilities.VisualTreeExtensions: walks the visual tree up.
using System.Windows;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>The nearest ancestor of type T (the element itself included), or null.</summary>
        public static T GetVisualAncestor<T>(this DependencyObject d) where T : class
        {
            var item = d;
            while (item != null)
            {
                if (item is T found) return found;
                item = item is Visual || item is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(item) : LogicalTreeHelper.GetParent(item);
            }
            return null;
        }
    }
}
