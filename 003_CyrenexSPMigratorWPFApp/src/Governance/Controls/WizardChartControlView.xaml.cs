/*
 * Code-behind of the wizard chart view; its constructor only builds the controls declared in the
 * XAML.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Interaction logic for WizardChartControlView.xaml
    /// </summary>
    public partial class WizardChartControlView : UserControl
    {
        public WizardChartControlView()
        {
            InitializeComponent();
        }
    }
}
