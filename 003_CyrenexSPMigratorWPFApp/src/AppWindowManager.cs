using Caliburn.Micro;
using MahApps.Metro.Controls;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// Shows the program's windows as MetroWindows: the toast notifier takes the first open
    /// MetroWindow as its parent.
    /// </summary>
    public class AppWindowManager : WindowManager
    {
        protected override Window EnsureWindow(object model, object view, bool isDialog)
        {
            return new MetroWindow
            {
                Content = view,
                Title = "Cyrenex SPMigrator",
                Width = 1280,
                Height = 800,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
        }
    }
}
