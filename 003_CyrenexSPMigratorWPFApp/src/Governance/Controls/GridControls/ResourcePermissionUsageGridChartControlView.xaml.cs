/*
 * Code-behind for a UserControl view; its constructor only loads the markup-defined layout through
 * InitializeComponent, and the class adds no behaviour of its own.
 */
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    ///     Interaction logic for ResourcePermissionUsageGridChartControlView.xaml
    /// </summary>
    public partial class ResourcePermissionUsageGridChartControlView : UserControl
    {
        public ResourcePermissionUsageGridChartControlView()
        {
            this.InitializeComponent();
        }
    }
}
