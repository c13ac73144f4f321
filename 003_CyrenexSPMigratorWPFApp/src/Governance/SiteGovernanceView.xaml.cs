/*
 * Code-behind of the site governance view; its content comes from its XAML markup.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    public partial class SiteGovernanceView : UserControl
    {
        public SiteGovernanceView()
        {
            InitializeComponent();
        }
    }
}
