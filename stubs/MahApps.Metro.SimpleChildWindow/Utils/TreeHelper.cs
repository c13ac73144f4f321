// Stand-in for MahApps.Metro.SimpleChildWindow.Utils.TreeHelper: walks the visual tree.
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.SimpleChildWindow.Utils
{
    public static class TreeHelper
    {
        /// <summary>The nearest ancestor of type T (visual parent first, then logical), or null.</summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null)
            {
                if (parent is T found)
                    return found;
                parent = GetParent(parent);
            }
            return null;
        }

        /// <summary>The first descendant of type T, breadth first (the shallowest one), or null.</summary>
        public static T FirstChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            var queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                foreach (var child in GetChildren(current))
                {
                    if (child is T found)
                        return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child == null)
                return null;
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
            {
                var visualParent = VisualTreeHelper.GetParent(child);
                if (visualParent != null)
                    return visualParent;
            }
            return LogicalTreeHelper.GetParent(child);
        }

        private static System.Collections.Generic.IEnumerable<DependencyObject> GetChildren(DependencyObject parent)
        {
            int count = parent is Visual || parent is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                    yield return VisualTreeHelper.GetChild(parent, i);
                yield break;
            }
            // Not rendered yet: fall back to the logical tree.
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
                if (child is DependencyObject d)
                    yield return d;
        }
    }
}
