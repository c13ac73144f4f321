namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamResourceExplorer
{
	/// <summary>
	/// Interaction logic for TeamResourceExplorerView.xaml
	/// </summary>
	public partial class TeamResourceExplorerView
	{
		public TeamResourceExplorerView()
		{
			// Builds the named elements that Caliburn.Micro binds by convention, such as
			// FetchTeamsAsync.
			InitializeComponent();
		}
	}
}
