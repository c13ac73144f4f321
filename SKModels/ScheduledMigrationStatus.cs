namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The state of a scheduled job or of one of its runs. Scheduled is a job waiting for its next
    /// run (the screens also name it InQueue, OnQueue, Queued, Waiting, Pending and Active);
    /// Running is a run under way (InProgress); Inactive a job switched off; Expired a repeating
    /// job past its end date.
    /// </summary>
    public enum ScheduledMigrationStatus
    {
        Scheduled,
        Running,
        Completed,
        Expired,
        Inactive,
        InQueue = Scheduled,
        OnQueue = Scheduled,
        Queued = Scheduled,
        Waiting = Scheduled,
        Pending = Scheduled,
        Active = Scheduled,
        InProgress = Running
    }
}
