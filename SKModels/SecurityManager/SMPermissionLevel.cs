namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A permission level (role definition) of a site.</summary>
    public class SMPermissionLevel
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>The level a grant gives when none is chosen.</summary>
        public bool IsDefaultPermission { get; set; }
        /// <summary>The object that holds the level (levels live on sites).</summary>
        public SharePointSiteObject SPSiteObject { get; set; }
        public string SiteUrl { get; set; }
    }
}
