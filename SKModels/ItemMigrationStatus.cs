namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Outcome of one report row.
    /// The connectors spell one outcome several ways; each group below is one value, because the same
    /// rows are set with one spelling and tested with another:
    /// Failed = Error = ERROR = Failure (the "rows with errors" check reads ERROR on rows set Failed/Error),
    /// Success = Successful = SUCCESSFULL = Migrated (a file row ends Migrated or Error, an item row Success or Failure),
    /// Warning = WARN, Cancelled = ABORTED (a cancelled run marks its rows aborted and saves them).
    /// </summary>
    public enum ItemMigrationStatus
    {
        Success,
        Successful = Success,
        SUCCESSFULL = Success,
        Migrated = Success,
        Warning,
        WARN = Warning,
        Failed,
        Error = Failed,
        ERROR = Failed,
        Failure = Failed,
        NotMigrated = Failed,
        Skipped,
        Cancelled,
        Migrating,
        BestEfforts,
        // An item the user chose to leave out of the migration (the legend shows the description).
        [System.ComponentModel.Description("Discarded")]
        Discarded,
        // A row whose object was copied with some of its parts left behind (a list without some of its items).
        PartialSuccess,
        // A row a post-migration check found matching its source.
        Validated,
        // The import screens' rows: an item read for the inventory, an item the copy created
        InventoryCompleted,
        NewlyCreated,
        // The file system to Teams screen's rows: done with nothing to copy (counted, no size), waiting in the queue.
        SuccessNoData,
        Queued,
        ABORTED = Cancelled,
        // The migration screen's name for an item still being copied.
        InProgress = Migrating,
        // The scheduled run's names: an item started and not finished, an object copied with parts left behind.
        Started = Migrating,
        PartiallyCopied = PartialSuccess,
        // The Teams screens' name for an item left out.
        Skip = Skipped,
        // The import and export screens' other names.
        PartialCopySuccess = PartialSuccess,
        Errored = Failed,
        // The file system to Teams screen's name for a warning.
        CompletedWithWarnings = Warning,
        // A row whose details were updated after it was first saved (counted as a success); after
        // the statuses above, none of which it shares a value with.
        DetailsUpdated = Queued + 100,
        // The private channels wizard's name for a row that completed with errors.
        Completed_with_errors = Warning
    }
}
