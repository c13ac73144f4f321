using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dashboard
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro's ViewLocator pairs this view with DashboardViewModel by name.
        /// </summary>
        public DashboardView()
        {         

        }
    }
}
