using System;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>A list or library as a web's list collection names it.</summary>
    public class SKListBase
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        /// <summary>The list's URL relative to its web.</summary>
        public string Url { get; set; }
        public string SiteUrl { get; set; }
        public SharePointSiteObject SPSiteObject { get; set; }
        public int ItemCount { get; set; }
        /// <summary>The size of its files in bytes (0 where not read).</summary>
        public long Size { get; set; }
        public bool HasUniqueRoleAssignments { get; set; }
    }
}
