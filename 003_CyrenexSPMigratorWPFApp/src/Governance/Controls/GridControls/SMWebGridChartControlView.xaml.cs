/*
 * WPF user control code-behind that only loads its companion XAML layout and adds no behaviour of
 * its own.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Interaction logic for SMWebGridChartControlView.xaml
    /// </summary>
    public partial class SMWebGridChartControlView : UserControl
    {
        public SMWebGridChartControlView()
        {
            // Loads the XAML-defined content; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
