using System;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// A SharePoint object (site collection, web, list) that the security manager acts on and the
    /// governance reports are filtered by; SiteId names the site collection it belongs to.
    /// </summary>
    public class SMResource
    {
        public Guid SiteId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        /// <summary>The URL of the site the resource is, or is in.</summary>
        public string SiteUrl { get; set; }
        /// <summary>The site collection the resource belongs to.</summary>
        public string SiteCollectionUrl { get; set; }
        public SharePointSiteObject SPSiteObject { get; set; }
    }
}
