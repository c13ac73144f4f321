using System;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>The shared link of a Box item.</summary>
    public class BoxSharedLink
    {
        public string Url { get; set; }
        /// <summary>"open" (anyone with the link), "company" or "collaborators".</summary>
        public string Access { get; set; }
        /// <summary>When the link stops working; null for a link without an end.</summary>
        public DateTime? UnsharedAt { get; set; }
        public bool IsPasswordEnabled { get; set; }
        public BoxSharedLinkPermissions Permissions { get; set; } = new BoxSharedLinkPermissions();
    }
}
