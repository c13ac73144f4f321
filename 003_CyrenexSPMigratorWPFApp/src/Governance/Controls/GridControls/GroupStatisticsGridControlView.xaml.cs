/*
 * Code-behind for the group statistics grid view; its constructor only loads the markup-defined
 * layout through InitializeComponent and adds no behaviour.
 */
using MahApps.Metro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    ///     Interaction logic for GroupStatisticsGridControlView.xaml
    /// </summary>
    public partial class GroupStatisticsGridControlView 
    {
        public GroupStatisticsGridControlView()
        {
            this.InitializeComponent();
        }

    }
}
