/*
 * Code-behind for the doughnut chart user control; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using NormeZo.ChartControls;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Interaction logic for DoughnutChartControlView.xaml
    /// </summary>
    public partial class DoughnutChartControlView : UserControl
    {
        public DoughnutChartControlView()
        {
            InitializeComponent();
        }
    }
}
