namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// State of a migration job, shown in the job lists and on completion.
    /// </summary>
    public enum MigrationStatus
    {
        InProgress,
        Completed,
        CompletedWithWarnings,
        CompletedWithErrors,
        Failed,
        Cancelled,
        Import2AzureSucceed,
        Import2AzureFailed,
        /// <summary>No status chosen: a filter on it keeps every row.</summary>
        NotSet,
        // The import and export screens' states: a run held by the user (Paused)
        Paused,
        // The names the migration screens give a run's state.
        Running = InProgress,
        Migrating = InProgress,
        Successful = Completed,
        MigrationCompleted = Completed,
        Failure = Failed,
        MigrationFailed = Failed,
        MigrationCancelled = Cancelled,
        // The migration screen's names for a run that threw (Faulted) or was stopped (Aborted).
        Faulted = Failed,
        Aborted = Cancelled,
        // The scheduled run's name for a run the user (or a stop rule) cancelled.
        UserCancelled = Cancelled,
        // The import and export screens' other names.
        Processing = InProgress,
        Error = Failed,
        Stopped = Cancelled,
        Crashed = Failed,
        // The private channels wizard's name for a run that stopped on an error.
        Compliance = Failed,
        // The file system content wizard's name for a run the user cancelled.
        Cancelling = Cancelled
    }
}
