/*
 * Code-behind for the file details child window; the constructor just loads its XAML layout.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.FileDetailsDialog
{
    public partial class FileDetailsDialogView : ChildWindow
    {
        public FileDetailsDialogView()
        {
            InitializeComponent();
        }
    }
}
