namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The kind of screen a SharePoint resource explorer serves (a migration's source or target, an
    /// import, an export, the CAML query builder's source ...), given when the explorer is made.
    /// </summary>
    public enum ResourceExplorerType
    {
        Default,
        Source,
        Target,
        Destination,
        Migration,
        MigratationExplorer,
        SpeedMigrator,
        DocumentMigration,
        Import,
        Computer,
        SharePoint,
        SharePointOnline
    }
}
