namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>Row properties the audit grids group by that carry no column of their own.</summary>
    public enum ViewFilterNames
    {
        Department
    }
}
