/*
 * Eight steps numbered 1 to 8; TeamConfiguration at 4 puts Mappings at 5, where the content
 * variant has it at 6.
 */
namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent
{
    public enum TeamsToTeamsScreen
    {
        SourceConnection = 1,
        SourceItems = 2,
        DestinationConnection = 3,
        TeamConfiguration = 4,
        Mappings = 5,
        GlobalSettings = 6,
        ReviewScreen = 7,
        StartMigration = 8,
    }
}
