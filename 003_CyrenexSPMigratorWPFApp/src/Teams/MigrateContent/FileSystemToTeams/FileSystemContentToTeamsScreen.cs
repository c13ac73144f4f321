/*
 * Wizard steps from SourceContent=1 to StartMigration=8; unlike FileSystemToTeamsScreen, it adds
 * DestinationItems at 3, which moves every later step up by one.
 */
namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams
{
    public enum FileSystemContentToTeamsScreen
    {
        SourceContent = 1,
        TargetConnection = 2,
        DestinationItems = 3,
        FileSytemConfiguration=4,
        Mappings = 5,
        GlobalSettings = 6,
        ReviewScreen = 7,
        StartMigration = 8
    }
}
