/*
 * Code-behind for a WPF user control. Its constructor only loads the XAML, and the class adds no
 * logic of its own.
 */
using System.Windows.Controls;
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// Interaction logic for MigrateToExistingTeamsView.xaml
    /// </summary>
    public partial class MigrateToExistingTeamsView : UserControl
    {
        public MigrateToExistingTeamsView()
        {
            InitializeComponent();
        }
    }
}
