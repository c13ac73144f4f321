namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>Where a governance data-collection job stands.</summary>
    public enum ScheduledJobStatus
    {
        NeverRun,
        Scheduled,
        Queued,
        /// <summary>Started by the scheduler on this machine; a run in progress.</summary>
        Inprogress,
        Running,
        Executed,
        InternalExecutionError,
        AccountTokenExpired,
        Error
    }
}
