/*
 * Code-behind for a WPF user control whose constructor just builds the element tree declared in
 * its XAML markup.
 */
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            this.InitializeComponent();
        }
    }
}
