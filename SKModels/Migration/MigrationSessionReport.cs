namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>
    /// A stored migration session as the recent-sessions lists show it: the saved report, read back
    /// from the history store. Opening one (published as a message) shows its details in a tab.
    /// </summary>
    public class MigrationSessionReport : MigrationReport
    {
    }
}
