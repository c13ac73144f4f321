namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// What was done to the object of a report row.
    /// Spellings of one action are one value: ADD = Add = Added = Create = Insert = Copy (an object created
    /// in the destination; a column's creation is Insert when it succeeds and Copy when it fails),
    /// UPDATE = Edit (an existing object changed), Skip = SkipItem = Skipped (nothing done to it).
    /// </summary>
    public enum MigrateAction
    {
        NONE,
        ADD,
        Add = ADD,
        Added = ADD,
        Create = ADD,
        Insert = ADD,
        Copy = ADD,
        UPDATE,
        Edit = UPDATE,
        Skip,
        SkipItem = Skip,
        Skipped = Skip,
        Read,
        Overwritten,
        MigrateContent,
        // The scheduled run's rows: a failure of the run as a whole (Migrate, Export), an item left out while the
        // source was read (Filter) and the row telling that the run was cancelled (Cancel).
        Migrate,
        Export,
        Filter,
        Cancel,
        // The import and export screens' rows: an export to a sheet, a failure no rule foresaw, a failed item
        ExportToExcel,
        UnexpectedError,
        Fail,
        // The Slack wizards' report rows: the report being prepared, and a failed step.
        PreparingReport,
        // The private channels wizard's row for a stored user's token.
        ACCESS_TOKEN,
        Error = Fail,
        // The Slack content and private channel wizards' other names.
        CREATE = ADD,
        SkippedV2 = Skip
    }
}
