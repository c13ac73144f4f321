/*
 * Code-behind for a WPF user control; the constructor only builds the control from its XAML markup
 * through InitializeComponent.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// Interaction logic for ConnectionDropdownView.xaml
    /// </summary>
    public partial class ConnectionDropdownView : UserControl
    {
        public ConnectionDropdownView()
        {
            this.InitializeComponent();
        }
    }
}
