namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>An object of a "top N" report (a site, list, user ...) with the count it is ranked by.</summary>
    public class PropertyCount<T>
    {
        public T Property { get; set; }
        public int Count { get; set; }
    }
}
