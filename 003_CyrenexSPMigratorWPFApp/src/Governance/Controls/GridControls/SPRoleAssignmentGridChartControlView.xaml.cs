/*
 * Code-behind for the role-assignment grid user control; its constructor only builds the XAML
 * layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Interaction logic for SPRoleAssignmentGridChartControlView.xaml
    /// </summary>
    public partial class SPRoleAssignmentGridChartControlView : UserControl
    {
        public SPRoleAssignmentGridChartControlView()
        {
            InitializeComponent();
        }
    }
}
