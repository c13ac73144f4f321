namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// Published after a job is scheduled, edited or has run: the schedule lists reload.
    /// CanUpdate asks the paged lists (completed jobs, a job's history) to reload as well;
    /// CanUpdateTeams marks a change made by a Teams/Slack screen.
    /// </summary>
    public class UpdateScheduledMigrationsMessage
    {
        public UpdateScheduledMigrationsMessage()
        {
        }

        public UpdateScheduledMigrationsMessage(bool canUpdate)
        {
            CanUpdate = canUpdate;
        }

        public bool CanUpdate { get; set; }

        public bool CanUpdateTeams { get; set; }
    }
}
