namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Published after a master job's items were edited or deleted: the scheduling home screen
    /// reloads the jobs it checks on each tick.
    /// </summary>
    public class UpdateTeamsJobsMessage
    {
    }
}
