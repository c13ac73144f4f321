/*
 * Code-behind for the default templates user control; it only loads its XAML-defined layout
 * through InitializeComponent and contains no other logic.
 */
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.DefaultTemplatesControl
{
    /// <summary>
    /// Interaction logic for DefaultTemplatesControlView.xaml
    /// </summary>
    public partial class DefaultTemplatesControlView : UserControl
    {
        public DefaultTemplatesControlView()
        {
            InitializeComponent();
        }
    }
}
