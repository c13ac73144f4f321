// Stand-in for GongSolutions.Wpf.DragDrop.Utilities.VisualTreeExtensions: walks the visual tree up and down.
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

        /// <summary>The first descendant of type T, breadth first, or null.</summary>
        public static T GetVisualDescendant<T>(this DependencyObject d) where T : DependencyObject
        {
            if (d == null) return null;
            var queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(d);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                var count = VisualTreeHelper.GetChildrenCount(current);
                for (var i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found) return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
