/*
 * WPF user control code-behind whose constructor only loads the layout declared in the paired
 * XAML.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for ImportDropboxView.xaml
    /// </summary>
    public partial class ImportDropboxView : UserControl
    {
        public ImportDropboxView()
        {
            InitializeComponent();
        }
    }
}
