/*
 * Code-behind for a MahApps SimpleChildWindow whose constructor only builds the content declared
 * in its XAML through InitializeComponent.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Scheduled
{
    using System.Windows;
    using System.Windows.Controls;
    using MahApps.Metro.SimpleChildWindow;

    /// <summary>
    /// Interaction logic for GovernanceJobHistoryView.xaml
    /// </summary>
    public partial class GovernanceJobHistoryView : ChildWindow
    {
        public GovernanceJobHistoryView()
        {
            InitializeComponent();
        }
    }
}
