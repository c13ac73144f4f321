/*
 * Code-behind for the import options child window; construction only loads the XAML-defined
 * content through InitializeComponent.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.ImportOptionsDialog
{
    /// <summary>
    /// Interaction logic for ImportOptionsDialogView.xaml
    /// </summary>
    public partial class ImportOptionsDialogView : ChildWindow
    {
        public ImportOptionsDialogView()
        {
            InitializeComponent();
        }
    }
}
