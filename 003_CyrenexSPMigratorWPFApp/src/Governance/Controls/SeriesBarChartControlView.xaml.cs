/*
 * Code-behind of the series bar chart view; its constructor only builds the controls declared in
 * the XAML.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Interaction logic for SeriesBarChartControlView.xaml
    /// </summary>
    public partial class SeriesBarChartControlView : UserControl
    {
        public SeriesBarChartControlView()
        {
            InitializeComponent();
        }
    }
}
