/*
 * Code-behind for the file-system-to-Teams content view. The constructor only calls
 * InitializeComponent, which loads the XAML markup and builds the control tree.
 */
using System.Windows.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsFileSystemExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams
{
	/// <summary>
	/// Interaction logic for FileSystemToTeamsContentView.xaml
	/// </summary>
	public partial class FileSystemToTeamsContentView : UserControl
	{
		public FileSystemToTeamsContentView()
		{
			InitializeComponent();
		}
	}
}
