/*
 * Code-behind for the reports user control. Its constructor only loads the XAML-defined layout
 * through InitializeComponent, so the class adds no logic beyond the markup.
 */
using System.Windows.Controls;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SKGovernance.Services.DashBoard;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Reports
{
    /// <summary>
    /// Interaction logic for ReportsView.xaml
    /// </summary>
    public partial class ReportsView : UserControl
    {
        public ReportsView()
        {
            InitializeComponent();
        }
    }
}
