using System;

namespace Cyrenex.SPMigrator.SKModels.Office365API
{
    /// <summary>A site collection as the tenant admin API lists it.</summary>
    public class SKSiteItem
    {
        public Guid SiteId { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public string Template { get; set; }
        public DateTime TimeCreated { get; set; }
    }
}
