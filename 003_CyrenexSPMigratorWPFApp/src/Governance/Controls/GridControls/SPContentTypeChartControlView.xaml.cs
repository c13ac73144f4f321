/*
 * Code-behind for the content-type grid user control; its constructor only builds the XAML layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Interaction logic for SPContentTypeChartControlView.xaml
    /// </summary>
    public partial class SPContentTypeChartControlView : UserControl
    {
        public SPContentTypeChartControlView()
        {
            InitializeComponent();
        }
    }
}
