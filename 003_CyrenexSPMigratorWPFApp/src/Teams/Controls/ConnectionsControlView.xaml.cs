/*
 * Code-behind for the connections WPF user control; its constructor only builds the layout
 * declared in XAML.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// Interaction logic for ConnectionsControlView.xaml
    /// </summary>
    public partial class ConnectionsControlView : UserControl
    {
        public ConnectionsControlView()
        {
            InitializeComponent();
        }
    }
}
