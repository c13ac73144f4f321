/*
 * WPF user control code-behind; the constructor only builds the visual tree described by its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for ImportOneDriveView.xaml
    /// </summary>
    public partial class ImportOneDriveView : UserControl
    {
        public ImportOneDriveView()
        {
            InitializeComponent();
        }
    }
}
