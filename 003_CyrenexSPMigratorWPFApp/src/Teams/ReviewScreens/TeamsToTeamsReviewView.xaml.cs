/*
 * Code-behind for the Teams-to-Teams review view; its constructor only loads the component tree
 * defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens
{
    /// <summary>
    /// Interaction logic for TeamsToTeamsReviewView.xaml
    /// </summary>
    public partial class TeamsToTeamsReviewView : UserControl
    {
        public TeamsToTeamsReviewView()
        {
            InitializeComponent();
        }
    }
}
