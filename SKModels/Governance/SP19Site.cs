namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A site collection as a SharePoint 2019 farm's data collection reads it; mapped to SPO365TenantSite for the reports.</summary>
    public class SP19Site : SP13Site
    {
    }
}
