/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;


namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    public partial class SMItemGridChartControlView : UserControl
    {
        public SMItemGridChartControlView()
        {
            InitializeComponent();
        }
    }
}
