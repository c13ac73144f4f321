/*
 * Code-behind for the tenant grid user control; its constructor only builds the XAML-defined
 * layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Interaction logic for SP0365TeanantGridView.xaml
    /// </summary>
    public partial class SP0365TeanantGridView : UserControl
    {
        public SP0365TeanantGridView()
        {
            InitializeComponent();
        }
    }
}
