using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for ImportBoxView.xaml
    /// </summary>
    public partial class ImportBoxView : UserControl
    {
        public ImportBoxView()
        {
            // Loads ImportBoxView.xaml; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
