namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>
    /// Whose a cloud item is, seen from the account the explorer shows: shared with it, owned by
    /// another user of the enterprise, or its own (sorted last to first: its own items come first).
    /// </summary>
    public enum FileBelongsTo
    {
        Shared,
        Owned,
        Personal
    }
}
