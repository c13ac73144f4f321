namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A list or library as a SharePoint 2013 farm's data collection reads it; mapped to SPO365List for the reports.</summary>
    public class SP2013List : SPListProperties
    {
    }
}
