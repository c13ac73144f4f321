namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A site collection as a SharePoint Online site's own data collection reads it; mapped to SPO365TenantSite for the reports.</summary>
    public class SPO365Site : SP13Site
    {
    }
}
