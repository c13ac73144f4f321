namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    /// <summary>
    /// Represent screens that are used to configure migration project settings
    /// </summary>
    public enum SlackContentsToTeamsScreen
    {
        /// <summary>
        /// Numbers match TeamsToTeamsContentScreen step for step, 1 through 9, though the two types
        /// are unrelated.
        /// </summary>
        SourceConnection = 1,
        SourceItems = 2,
        DestinationConnection = 3,
        DestinationItems = 4,
        ChannelConfiguration = 5,

        Mappings = 6,
        GlobalSettings = 7,
        ReviewScreen = 8,
        StartMigration = 9,
    }
}
