/*
 * Caliburn.Micro screen for the dashboard, with "Dashboard" as its DisplayName.
 */
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Dashboard
{
    public class DashboardViewModel : Screen
    {
        public DashboardViewModel()
        {
            DisplayName = "Dashboard";
        }
    }
}
