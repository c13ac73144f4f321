/*
 * Code-behind for the file-system-to-Teams view; its constructor only builds the controls declared
 * in the XAML and adds no behaviour.
 */
#region cs std imports
#endregion cs std imports

#region Proj imports
using MahApps.Metro.Controls;
using NormeZo;
using System.Windows.Controls;
#endregion

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams
{
    public partial class FileSystemToTeamsView : UserControl
    {
        #region Constructor

        public FileSystemToTeamsView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
