namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A site collection as a SharePoint 2010 farm's data collection reads it (the members every site row shares); mapped to SPO365TenantSite for the reports.</summary>
    public class SP10Site : SP13Site
    {
    }
}
