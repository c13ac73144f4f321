namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Where the objects a copied list depends on (site columns, content types, lookups) are created.
    /// </summary>
    public enum DependencyCopyLocation
    {
        Root,
        SameWeb,
        ParentSite,
        CustomLocaton,
        SharePointSite,
        Published,
        CreateWebWithOriginalName,
        Custom,
        CURRENT_WEB,
        CUSTOM
    }
}
