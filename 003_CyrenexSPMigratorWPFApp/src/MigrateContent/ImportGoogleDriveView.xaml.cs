/*
 * Code-behind for a WPF user control.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for ImportGoogleDriveView.xaml
    /// </summary>
    public partial class ImportGoogleDriveView : UserControl
    {
        public ImportGoogleDriveView()
        {
            // Builds the XAML-declared elements; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
