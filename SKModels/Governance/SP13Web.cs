namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A web as a SharePoint 2013 farm's data collection reads it; mapped to SPO365Web for the reports.</summary>
    public class SP13Web : SPWebProperties
    {
    }
}
