/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout through
 * InitializeComponent; all behaviour lives in the XAML and bindings.
 */
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Interaction logic for SMUserGridChartControlView.xaml
    /// </summary>
    public partial class SMUserGridChartControlView : UserControl
    {
        public SMUserGridChartControlView()
        {
            InitializeComponent();
        }
    }
}
