using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens
{
    /// <summary>
    /// The review step of the Slack to Teams wizards; Caliburn.Micro pairs it with
    /// SlackToTeamsReviewViewModel by name.
    /// </summary>
    public partial class SlackToTeamsReviewView : UserControl
    {
        public SlackToTeamsReviewView()
        {
            InitializeComponent();
        }
    }
}
