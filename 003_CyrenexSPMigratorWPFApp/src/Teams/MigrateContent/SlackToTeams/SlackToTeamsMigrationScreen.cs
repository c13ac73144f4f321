/*
 * Eight numbered steps of the Slack to Teams migration flow, with the user steps placed between
 * the connections and the mappings.
 */
namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    public enum SlackToTeamsMigrationScreen
    {
        SourceConnection = 1,
        DestinationConnection = 2,
        Users = 3,
        UsersConfiguration = 4,
        Mappings = 5,
        GlobalSettings = 6,
        ReviewScreen = 7,
        StartMigration = 8
    }
}
