/*
 * Code-behind for the scheduled governance home user control; the constructor only loads its XAML
 * content through InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Interaction logic for GovernanceScheduledHomeView.xaml
    /// </summary>
    public partial class GovernanceScheduledHomeView : UserControl
    {
        public GovernanceScheduledHomeView()
        {
            InitializeComponent();
        }
    }
}
