/*
 * Code-behind for a WPF user control whose constructor only loads its XAML markup, with no other
 * logic.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{

    /// <summary>
    /// Interaction logic for GridChartControlView.xaml
    /// </summary>
    public partial class GridChartControlView : UserControl
    {
        public GridChartControlView()
        {
            this.InitializeComponent();
        }
    }
}
