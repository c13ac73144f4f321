/*
 * Code-behind for the custom chart tooltip user control; its constructor only loads the layout
 * defined in XAML.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.Tooltip
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CustomTooltipView.xaml
    /// </summary>
    public partial class CustomTooltipView : UserControl
    {
        public CustomTooltipView()
        {
            InitializeComponent();
        }
    }
}
