/*
 * Code-behind for the download control, which only loads its XAML layout in the constructor.
 */
using MahApps.Metro.Controls.Dialogs;
using Cyrenex.SPMigrator.Helper;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.UpdateWindow
{
    /// <summary>
    /// Interaction logic for DownloadControl.xaml
    /// </summary>
    public partial class DownloadControl : UserControl
    {
        public DownloadControl()
        {
            InitializeComponent();
        }
        
    }
}
