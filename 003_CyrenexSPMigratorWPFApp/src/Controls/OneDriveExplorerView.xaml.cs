/*
 * Builds the OneDrive explorer control from its XAML; beyond InitializeComponent it adds no
 * behaviour, leaving everything to markup and bindings.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using MahApps.Metro.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Interaction logic for OneDriveExplorerView.xaml
    /// </summary>
    public partial class OneDriveExplorerView : UserControl
    {
        public OneDriveExplorerView()
        {
            InitializeComponent();
        }
    }
}
