/*
 * Three actions on a scheduled item: edit its schedule, edit its settings, or delete the job.
 */
namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    public enum ScheduledItemOperation
    {
        EditSchedule,
        EditSettings,
        DeleteJob
    }
}
