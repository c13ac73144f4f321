namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Tag of a problem met while reading an item.
    /// </summary>
    public enum WarningOrErrorTag
    {
        PermissionError,
        // Default marks no issue and is never offered as a filter; SharedWithSpecificUsers is
        // offered only in the dialog's filter.
        Default,
        SharedWithSpecificUsers,
        // The import screens' tags: a path the file system refused, an error no rule foresaw
        FileSystemPathError,
        UnexpectedError,
    }
}
