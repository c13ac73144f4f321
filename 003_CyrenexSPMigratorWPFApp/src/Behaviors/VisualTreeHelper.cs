/*
 * Finds elements of one exact type anywhere below a given element in the WPF visual tree, depth
 * first, and can pick the one produced by a given control's template. The class shares its name
 * with System.Windows.Media.VisualTreeHelper, so calls to the framework class inside are fully
 * qualified.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Behaviors
{
    public static class VisualTreeHelper
    {
        private static void GetVisualChildren<T>(DependencyObject current, Collection<T> children) where T : DependencyObject
        {
            if (current != null)
            {
                // The type must match exactly, so subclasses of T are not collected; the starting
                // element itself counts if it matches.
                if (current.GetType() == typeof(T))
                {
                    children.Add((T)current);
                }
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    GetVisualChildren<T>(System.Windows.Media.VisualTreeHelper.GetChild(current, i), children);
                }

            }
        }

        public static Collection<T> GetVisualChildren<T>(DependencyObject current) where T : DependencyObject
        {
            if (current == null)
            {
                return null;
            }

            Collection<T> children = new Collection<T>();
            GetVisualChildren<T>(current, children);
            return children;
        }


        /// <summary>
        /// Returns the first match whose TemplatedParent is the given element, or null when none is
        /// found.
        /// </summary>
        public static T GetVisualChild<T, P>(P templatedParent) where T : FrameworkElement where P : FrameworkElement
        {
            Collection<T> visualChildren = GetVisualChildren<T>(templatedParent);
            foreach (T child in visualChildren)
            {
                if (child.TemplatedParent == templatedParent)
                {
                    return child;
                }
            }
            return default(T);
        }
    }
}
