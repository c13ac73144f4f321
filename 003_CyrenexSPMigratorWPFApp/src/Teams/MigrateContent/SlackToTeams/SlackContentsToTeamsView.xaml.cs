/*
 * WPF user control with no logic beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
	public partial class SlackContentsToTeamsView : UserControl
	{
		public SlackContentsToTeamsView()
		{
			InitializeComponent();
		}
	}
}
