namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>How many rows a governance grid asks for a page (its value is the page size); None asks for every row.</summary>
    public enum GovernanceItemsPerPage
    {
        None = 0,
        Thousand = 1000
    }
}
