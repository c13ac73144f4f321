namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Tag of a problem met while reading an item.
    /// </summary>
    public enum WarningOrErrorTag
    {
        PermissionError
    }
}
