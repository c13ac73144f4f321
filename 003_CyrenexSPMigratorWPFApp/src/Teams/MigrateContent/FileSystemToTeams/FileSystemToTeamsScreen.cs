/*
 * Seven wizard steps numbered 1 to 7; FileSytemConfiguration is 3 here but 4 in
 * FileSystemContentToTeamsScreen, so equal names carry different values.
 */
namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams
{
    public enum FileSystemToTeamsScreen
    {
        SourceContent = 1,    
        TargetConnection = 2, 
        FileSytemConfiguration=3,
        Mappings = 4,     
        GlobalSettings = 5,          
        ReviewScreen = 6,         
        StartMigration = 7
    }
}
