namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Where a copied web lands: into an existing web, as a sub site, or at the target's default place.
    /// </summary>
    public enum DependencyWebCopyLocation
    {
        ExiistingWeb,
        Subsite,
        Default,
        TargetWebSite,
        SitePages
    }
}
