/*
 * Code-behind for the global settings view; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// Interaction logic for GlobalSettingsView.xaml
    /// </summary>
    public partial class GlobalSettingsView : UserControl
    {
        public GlobalSettingsView()
        {
            InitializeComponent();
        }
    }
}
