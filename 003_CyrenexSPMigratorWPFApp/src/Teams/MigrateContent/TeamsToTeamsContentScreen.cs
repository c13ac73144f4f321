/*
 * Nine content migration steps numbered 1 to 9; DestinationItems (4) and ChannelConfiguration (5)
 * come before Mappings at 6.
 */
namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent
{
    public enum TeamsToTeamsContentScreen
    {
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
