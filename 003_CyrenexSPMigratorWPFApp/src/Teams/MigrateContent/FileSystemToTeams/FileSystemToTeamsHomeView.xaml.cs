/*
 * Code-behind for the file-system-to-Teams home view; its constructor only builds the controls
 * declared in the XAML and adds no behaviour.
 */
#region cs std imports
#endregion cs std imports

#region Proj imports
using MahApps.Metro.Controls;
using System.Windows.Controls;
#endregion

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams
{
    public partial class FileSystemToTeamsHomeView : UserControl
    {
        #region Constructor

        public FileSystemToTeamsHomeView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
