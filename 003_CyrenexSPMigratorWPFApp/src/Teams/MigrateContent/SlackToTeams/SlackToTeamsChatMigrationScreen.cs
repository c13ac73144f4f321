/*
 * Nine chat migration steps numbered 1 to 9; user and group conversations are steps 3 and 4, and
 * Mappings (5) comes before GroupConfiguration (6).
 */
namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    public enum SlackToTeamsChatMigrationScreen
    {
        SourceConnection = 1,
        DestinationConnection = 2,
        UsersConversations = 3,
        GroupsConversations = 4,
        Mappings = 5,
        GroupConfiguration = 6,
        GlobalSettings = 7,
        ReviewScreen = 8,
        StartMigration = 9
    }
}
