/*
 * An empty class with no members; any meaning rests on its type alone.
 */
namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public class ResetPackageMessage
    {
        
    }
}
