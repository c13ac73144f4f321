namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A SharePoint object chosen as a source or destination (for the connectors: a destination list).
    /// </summary>
    public class Resource
    {
        public Resource()
        {
        }

        public Resource(SharePointSiteObject nodeType)
        {
            NodeType = nodeType;
        }

        public string ID { get; set; }
        public string SiteUrl { get; set; }
        public string Name { get; set; }
        /// <summary>The object's URL (a web's absolute URL, a list's URL relative to its web).</summary>
        public string Url { get; set; }
        public SharePointSiteObject NodeType { get; set; }
        /// <summary>The web template a site collection was made from (GROUP#0: a Microsoft 365 group site).</summary>
        public string webTemplateId { get; set; }
    }
}
