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
        /// <summary>Keeps the existing item and writes the new one under the next free numbered name.</summary>
        KeepBoth,
        /// <summary>Copies the item under a new name beside the existing one.</summary>
        RenameNew,
        /// <summary>Asks the user what to do, item by item.</summary>
        UserAction,
        /// <summary>Asks for each existing item when it is met (not offered by the pre-check options dialog).</summary>
        AskEveryItem,
        /// <summary>Writes a copy of the file beside the existing one (not offered by the Teams settings step).</summary>
        CreateCopyOfFile,
        // Aliases last, so no plain member takes an alias's number (KeepBoth used to share SKIP_MERGE's).
        Skip = SkipItem,
        Replace = ReplaceItem
    }
}
