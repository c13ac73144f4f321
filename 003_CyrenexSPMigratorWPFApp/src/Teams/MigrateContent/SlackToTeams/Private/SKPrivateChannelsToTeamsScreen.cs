/*
 * Nine numbered steps of the private-channel Slack to Teams flow, from source connection to
 * starting the migration.
 */
namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams.Private
{
    public enum SKPrivateChannelsToTeamsScreen
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no step.
        /// </summary>
        SourceConnection = 1,
        SourceItems = 2,
        DestinationConnection = 3,
        DestinationItems = 4,
        ChannelConfiguration = 5,
        Mappings = 6,
        GlobalSettings = 7,
        ReviewScreen = 8,
        StartMigration = 9
    }
}
