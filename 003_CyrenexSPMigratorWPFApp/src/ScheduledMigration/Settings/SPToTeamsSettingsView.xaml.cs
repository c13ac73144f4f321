namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    /// <summary>
    /// Interaction logic for SPToTeamsSettingsView.xaml
    /// </summary>
    public partial class SPToTeamsSettingsView
    {
        /// <summary>
        /// Caliburn.Micro binds each x:Name in the XAML to the same-named view-model member.
        /// </summary>
        public SPToTeamsSettingsView()
        {
            InitializeComponent();
        }
    }
}
