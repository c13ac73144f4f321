namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Date range a governance widget reads. Last_7_Days and Last7Days are one value.
    /// </summary>
    public enum DateFilter
    {
        Last7Days,
        Last30Days,
        Last_7_Days = Last7Days
    }
}
