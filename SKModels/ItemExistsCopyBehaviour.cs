namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// What to do with an item that already exists in the destination.
    /// SkipItem: leave it; ReplaceItem: delete it and copy again; SKIP_MERGE: copy only a newer source version.
    /// </summary>
    public enum ItemExistsCopyBehaviour
    {
        SkipItem,
        ReplaceItem,
        SKIP_MERGE,
        Skip = SkipItem,
        Replace = ReplaceItem,
        /// <summary>Keeps the existing item and writes the new one under the next free numbered name.</summary>
        KeepBoth,
        /// <summary>Copies the item under a new name beside the existing one.</summary>
        RenameNew,
        /// <summary>Asks the user what to do, item by item.</summary>
        UserAction
    }
}
