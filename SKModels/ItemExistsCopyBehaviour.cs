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
        SKIP_MERGE
    }
}
