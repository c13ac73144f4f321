namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Which rows a configuration step's view filter shows: all of them, or only those with an
    /// invalid or duplicate name, or (Slack channels) unsupported ones.
    /// </summary>
    public enum ViewItemType
    {
        All,
        InvalidName,
        DuplicateName,
        Unsupported,
        // The Slack channel step's names.
        AllItems = All,
        Duplicated = DuplicateName
    }
}
