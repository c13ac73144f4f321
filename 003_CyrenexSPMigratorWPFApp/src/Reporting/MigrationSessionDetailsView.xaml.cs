/*
 * Code-behind for the session details control; its constructor only loads the markup-defined
 * layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Reporting
{
    /// <summary>
    /// Interaction logic for MigrationSessionDetailsView.xaml
    /// </summary>
    public partial class MigrationSessionDetailsView : UserControl
    {
        public MigrationSessionDetailsView()
        {
            InitializeComponent();
        }
    }
}
