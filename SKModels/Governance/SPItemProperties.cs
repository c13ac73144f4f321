using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A file of a library as the largest-files grid lists it.</summary>
    public class SPItemProperties
    {
        public Guid SiteId { get; set; }
        public string SiteUrl { get; set; }
        public string WebTitle { get; set; }
        public string ListTitle { get; set; }
        public string ListUrl { get; set; }
        public string ItemTitle { get; set; }
        public string ItemUrl { get; set; }
        /// <summary>In bytes.</summary>
        public long FileSize { get; set; }
    }
}
