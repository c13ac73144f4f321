/*
 * WPF user control code-behind; all visible content comes from the markup loaded in the
 * constructor.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for MigrationHomeView.xaml
    /// </summary>
    public partial class MigrationHomeView : UserControl
    {
        public MigrationHomeView()
        {
            InitializeComponent();
        }
    }
}
