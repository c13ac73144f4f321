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
        Import2AzureFailed
    }
}
