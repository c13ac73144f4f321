namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Parameters of a site-column migration.
    /// </summary>
    public class SiteColParams
    {
    }
}
