/*
 * Code-behind for a WPF user control whose constructor does nothing but load its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for InfoPathFormMigrationView.xaml
    /// </summary>
    public partial class InfoPathFormMigrationView : UserControl
    {
        public InfoPathFormMigrationView()
        {
            // Builds the elements declared in the XAML, so named controls exist only after this
            // call.
            InitializeComponent();
        }
    }
}
