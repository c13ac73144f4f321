// Stand-in for MahApps.Metro.SimpleChildWindow's ChildWindowManager: shows a ChildWindow inside a
// panel of a window, over that panel's content.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.SimpleChildWindow
{
    public static class ChildWindowManager
    {
        /// <summary>
        /// Shows the child window in the container (or, without one, in the window's root panel) and
        /// completes once it is shown. When the child window closes, onClosed is called, so the
        /// caller learns that the user closed it.
        /// </summary>
        public static Task ShowChildWindowAsync(this Window window, ChildWindow dialog, Panel container, Action onClosed)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));
            if (dialog == null)
                throw new ArgumentNullException(nameof(dialog));

            var host = container ?? window.Content as Panel;
            if (host == null)
                throw new InvalidOperationException("The child window needs a panel to be shown in.");

            if (onClosed != null)
            {
                EventHandler closed = null;
                closed = (s, e) =>
                {
                    dialog.ClosingFinished -= closed;
                    onClosed();
                };
                dialog.ClosingFinished += closed;
            }

            // Cover every row and column of a grid, on top of its other children.
            if (host is Grid grid)
            {
                Grid.SetRowSpan(dialog, Math.Max(1, grid.RowDefinitions.Count));
                Grid.SetColumnSpan(dialog, Math.Max(1, grid.ColumnDefinitions.Count));
            }
            Panel.SetZIndex(dialog, host.Children.OfType<UIElement>().Select(Panel.GetZIndex).DefaultIfEmpty(0).Max() + 1);

            if (!host.Children.Contains(dialog))
                host.Children.Add(dialog);
            dialog.IsOpen = true;
            return Task.CompletedTask;
        }
    }
}
