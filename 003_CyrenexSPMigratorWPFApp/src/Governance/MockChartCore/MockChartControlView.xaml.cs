/*
 * Code-behind for a WPF user control; its constructor only calls InitializeComponent, which loads
 * the control's XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.MockChartCore
{
    /// <summary>
    /// Interaction logic for MockChartControlView.xaml
    /// </summary>
    public partial class MockChartControlView : UserControl
    {
        public MockChartControlView()
        {
            InitializeComponent();
        }
    }
}
