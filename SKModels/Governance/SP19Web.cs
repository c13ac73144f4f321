namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A web as a SharePoint 2019 farm's data collection reads it; mapped to SPO365Web for the reports.</summary>
    public class SP19Web : SPWebProperties
    {
    }
}
