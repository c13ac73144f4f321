namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>A SharePoint web (site or sub-site).</summary>
    public class SKWeb
    {
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>The web's name as the explorers show it.</summary>
        public string Name { get; set; }
        public string Url { get; set; }
        public string ServerRelativeUrl { get; set; }
        /// <summary>The URL of the site collection the web is in.</summary>
        public string SiteUrl { get; set; }
        public bool IsRootWeb { get; set; }
        public bool HasUniqueRoleAssignments { get; set; }
    }
}
