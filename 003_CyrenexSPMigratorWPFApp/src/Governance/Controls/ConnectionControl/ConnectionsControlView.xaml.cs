/*
 * Code-behind for the connections user control; its constructor only loads the XAML layout, and it
 * holds no other logic.
 */
using Cyrenex.SPMigrator.Helper.Common;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.ConnectionControl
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
