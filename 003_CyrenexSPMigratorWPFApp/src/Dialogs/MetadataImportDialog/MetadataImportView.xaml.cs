/*
 * Code-behind of the metadata import child window; it only loads its XAML layout.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for MetadataImportView.xaml
    /// </summary>
    public partial class MetadataImportView : ChildWindow
    {
        public MetadataImportView()
        {
            // Builds the controls declared in the XAML markup.
            InitializeComponent();
        }
    }
}
