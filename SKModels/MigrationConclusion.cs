namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>How a migration run ended, as its report keeps it.</summary>
    public enum MigrationConclusion
    {
        InProgress,
        Completed,
        CompletedWithWarnings,
        CompletedWithErrors,
        Failed,
        Cancelled,
        Stopped,
        MigrationAborted,
        // Ended because the disk or the destination ran short of space.
        DataLow,
        DiskWarning,
        LowDiskSpace,
        InsufficientSpace,
        Failed_InsufficientDiskSpace,
        MigrationTerminatedDueToLowDiskSpace,
        PartialCopyDueLowStorage,
        DestinationResourceExhausted
    }
}
