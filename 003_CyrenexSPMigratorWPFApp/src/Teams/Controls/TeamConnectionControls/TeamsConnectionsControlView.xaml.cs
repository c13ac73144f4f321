namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls
{
	/// <summary>
	/// Interaction logic for TeamsConnectionsControlView.xaml
	/// </summary>
	public partial class TeamsConnectionsControlView
	{
		public TeamsConnectionsControlView()
		{
			InitializeComponent();
		}
	}
}
