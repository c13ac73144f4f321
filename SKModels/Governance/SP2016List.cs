namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A list or library as a SharePoint 2016 farm's data collection reads it; mapped to SPO365List for the reports.</summary>
    public class SP2016List : SPListProperties
    {
    }
}
