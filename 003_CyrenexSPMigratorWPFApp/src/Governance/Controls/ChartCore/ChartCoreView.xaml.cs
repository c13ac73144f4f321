/*
 * Code-behind for a WPF user control whose constructor only builds the layout defined in its
 * markup.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.ChartCore
{
    /// <summary>
    /// Interaction logic for ChartCoreView.xaml
    /// </summary>
    public partial class ChartCoreView : UserControl
    {
        public ChartCoreView()
        {
            InitializeComponent();
        }
    }
}
