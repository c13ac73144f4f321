namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    /// <summary>The first crumb of the dashboard's trail (a report's grid is the second).</summary>
    public enum GovernanceTabs
    {
        Reports
    }
}
