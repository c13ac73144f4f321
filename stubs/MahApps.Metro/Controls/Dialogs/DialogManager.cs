// Stand-in for MahApps.Metro's DialogManager: shows and hides a metro dialog over a MetroWindow's
// content.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        /// <summary>
        /// Puts the dialog over the window's content (the content moves into a grid beneath it when
        /// it is not a grid already) and completes once it is shown.
        /// </summary>
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));
            if (dialog == null)
                throw new ArgumentNullException(nameof(dialog));

            if (!(window.Content is Grid host))
            {
                var content = window.Content as UIElement;
                host = new Grid();
                window.Content = host;
                if (content != null)
                    host.Children.Add(content);
            }
            Grid.SetRowSpan(dialog, Math.Max(1, host.RowDefinitions.Count));
            Grid.SetColumnSpan(dialog, Math.Max(1, host.ColumnDefinitions.Count));
            Panel.SetZIndex(dialog, int.MaxValue);
            if (!host.Children.Contains(dialog))
                host.Children.Add(dialog);
            return Task.CompletedTask;
        }

        /// <summary>Takes the dialog away from the window; a dialog not shown there is ignored.</summary>
        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog)
        {
            if (dialog?.Parent is Panel panel)
                panel.Children.Remove(dialog);
            return Task.CompletedTask;
        }
    }
}
