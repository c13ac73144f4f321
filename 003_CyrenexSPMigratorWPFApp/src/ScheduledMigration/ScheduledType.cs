/*
 * Schedule filter choices All, Current and Expired; All is 0, the default.
 */
namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    public enum ScheduledType
    {
        All,
        Current,
        Expired
    }
}
