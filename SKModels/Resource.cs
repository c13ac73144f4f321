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
        /// <summary>A list's internal (URL) name, its list template number, its item count and description.</summary>
        public string InternalName { get; set; }
        public int ListTemplateID { get; set; }
        public int ItemsCount { get; set; }
        public string Description { get; set; }
        /// <summary>The web template a site collection was made from (GROUP#0: a Microsoft 365 group site).</summary>
        public string webTemplateId { get; set; }
        /// <summary>Whether the object has permissions of its own; null where it can have none to inherit (a root site).</summary>
        public bool? HasUniquePermission { get; set; }
        /// <summary>The URL of the site collection the object is in.</summary>
        public string SiteCollectionUrl { get; set; }
        /// <summary>Children already loaded with the object (a tree read in one go).</summary>
        public System.Collections.Generic.List<Resource> Children { get; set; } = new System.Collections.Generic.List<Resource>();
    }
}
