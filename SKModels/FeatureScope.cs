namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Scope at which a SharePoint feature is activated.
    /// </summary>
    public enum FeatureScope
    {
        Web,
        Site
    }
}
