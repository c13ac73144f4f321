/*
 * Code-behind for the site grid chart user control; its constructor only builds the visual tree
 * declared in the XAML, and the control holds no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Interaction logic for SPSiteGridChartControlView.xaml
    /// </summary>
    public partial class SPSiteGridChartControlView : UserControl
    {
        public SPSiteGridChartControlView()
        {
            InitializeComponent();
        }
    }
}
