namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>The direction of a report ordering.</summary>
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
