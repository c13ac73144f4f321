namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A SharePoint object chosen as a source or destination (for the connectors: a destination list).
    /// </summary>
    public class Resource
    {
        public string ID { get; set; }
        public string SiteUrl { get; set; }
    }
}
