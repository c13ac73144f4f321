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
        /// <summary>Copies every item without looking whether it exists (not recommended).</summary>
        FORCECOPY,
        /// <summary>Updates the existing item's checked-in draft (a file system import; not offered by its settings step).</summary>
        UpdateCheckinDraft,
        /// <summary>Overwrites only the items that did not change at the destination (not offered for Teams).</summary>
        OverwriteUnchanged,
        /// <summary>Writes the source as a new version of the existing item (replacing its content); AppendVersion adds the source's versions after the existing ones.</summary>
        UpdateVersion,
        AppendVersion,
        /// <summary>Writes the source as a minor version of the existing item.</summary>
        CopyMinorVersion,
        /// <summary>Merges the source file's versions into the existing file's history; AddNewVersions adds the source's versions as new versions on top.</summary>
        MergeFileVersions,
        AddNewVersions,
        /// <summary>Leaves the existing item and reports nothing (the content options' choice outside a pre-migration check).</summary>
        DoNothing,
        // Aliases last, so no plain member takes an alias's number (KeepBoth used to share SKIP_MERGE's).
        Skip = SkipItem,
        Replace = ReplaceItem,
        // The names the Teams settings and review steps use.
        SKIP = SkipItem,
        REPLACE = ReplaceItem,
        IGNORE_UPDATE = SKIP_MERGE,
        IfNewerVersion = SKIP_MERGE,
        COPY = KeepBoth,
        DuplicateItem = KeepBoth,
        AlwaysCopyItem = FORCECOPY,
        // The site copy options' name for replacing what already exists.
        OverWriteExisting = ReplaceItem,
        // The import options' names: copy beside the existing item, copy without looking, overwrite.
        Copy = KeepBoth,
        CopyForcefully = FORCECOPY,
        OverWrite = ReplaceItem,
        // The import and export screens' other names.
        CopyAndReplace = ReplaceItem
    }
}
