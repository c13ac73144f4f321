using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// The users step of the SharePoint to Teams wizard; Caliburn.Micro pairs it with
    /// UsersConfigurationViewModel by name.
    /// </summary>
    public partial class UsersConfigurationView : UserControl
    {
        public UsersConfigurationView()
        {
            InitializeComponent();
        }
    }
}
