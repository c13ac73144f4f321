/*
 * A plain data holder with one settable flag, IsUpdate.
 */
namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public class UpdateRecentSessions
    {
        public bool IsUpdate { get; set; }
    }
}
