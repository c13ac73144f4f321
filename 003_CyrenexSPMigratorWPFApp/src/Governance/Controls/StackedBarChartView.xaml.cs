/*
 * Code-behind of the stacked bar chart view; its constructor only builds the controls declared in
 * the XAML.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Interaction logic for StackedBarChartView.xaml
    /// </summary>
    public partial class StackedBarChartView : UserControl
    {
        public StackedBarChartView()
        {
            InitializeComponent();
        }
    }
}
