namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// How a report row is written when an item is notified as transferred.
    /// INSERT = New = Initialize: the first write of a row, made before any work on its object starts.
    /// UPDATE = Edit = Info: a later write of a row already written (the same rows of a batch).
    /// Save: the final write of a row first written with Initialize.
    /// Append: a row added to the report (a new row, or the last state of a row written before).
    /// Csv: a row written to the log file only.
    /// </summary>
    public enum SaveMode
    {
        INSERT,
        New = INSERT,
        Initialize = INSERT,
        UPDATE,
        Create = INSERT,
        Update = UPDATE,
        /// <summary>An update of a row that was already announced, with no fresh notice of its own.</summary>
        Silent = 100,
        Edit = UPDATE,
        Info = UPDATE,
        Save,
        Append,
        Csv,
        Insert = INSERT,
        // A report's first save (kept as a new record) and its last (an update of it).
        ReportInitial = INSERT,
        ReportFinal = UPDATE,
        // A row saved for the first time that also counts towards the report's totals.
        InsertAndUpdate = 101,
        /// <summary>A copy that restores what a backup holds (a workflow restore), not a fresh add.</summary>
        Restore = 102,
        // The import screens' saves: rows queued for a later write, a part of a report, a row saved as given, many rows at once
        Queued = 103,
        Partial,
        RawSave,
        BulkInsert,
        // The migration screen's names: a report or row saved for the first time (Add, Start, NewSession,
        // Serialization: the report kept before a copy starts), its later saves (End, EndSession, Return, Excel:
        // the report updated when the run ends), and a row saved that also counts towards the totals.
        Add = INSERT,
        Start = INSERT,
        NewSession = INSERT,
        Serialization = INSERT,
        End = UPDATE,
        EndSession = UPDATE,
        Return = UPDATE,
        Excel = UPDATE,
        AddOrUpdate = InsertAndUpdate,
        // The scheduled run's names: a first save, a later one, and a first save that counts towards the totals.
        CreateOnly = INSERT,
        IncrementalUpdate = UPDATE,
        CreateAndIncrement = InsertAndUpdate,
        // The import and export screens' other names.
        Begin = INSERT,
        Complete = UPDATE,
        Error = UPDATE,
        // The file system to Teams screen's name for a row saved that also counts towards the totals.
        InsertOrUpdate = InsertAndUpdate,
        // The Slack wizards' report saves: rows saved in bulk, the run's first and last report save.
        SaveInBulk = BulkInsert,
        Intial = INSERT,
        Final = UPDATE,
        EDIT = UPDATE,
        ADD = INSERT,
        // The file system content wizard's last save of the whole report when its run ends.
        All = UPDATE
    }
}
