namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>
    /// A site (web) a migration reads from or writes to.
    /// </summary>
    public class SKWebInfo
    {
        public string WebId { get; set; }
        public string SiteName { get; set; }
        public string SiteUrl { get; set; }
    }
}
