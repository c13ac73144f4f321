/*
 * Code-behind for a resource grid chart control view; its only work is loading the XAML layout
 * through InitializeComponent, so any data and behavior live outside this class.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls;
using System.Security;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Interaction logic for SMResourceGridChartControlView.xaml
    /// </summary>
    public partial class SMResourceGridChartControlView : UserControl
    {
        public SMResourceGridChartControlView()
        {
            InitializeComponent();
        }
    }
}
