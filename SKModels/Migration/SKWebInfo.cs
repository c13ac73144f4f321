namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>
    /// A site (web) a migration reads from or writes to.
    /// </summary>
    public class SKWebInfo
    {
        public SKWebInfo()
        {
        }

        /// <summary>A web known by its URL and name only (its id unknown).</summary>
        public SKWebInfo(string siteUrl, string siteName) : this(siteUrl, siteName, null)
        {
        }

        public SKWebInfo(string siteUrl, string siteName, string webId)
        {
            SiteUrl = siteUrl;
            SiteName = siteName;
            WebId = webId;
        }

        public string WebId { get; set; }
        public string SiteName { get; set; }
        public string SiteUrl { get; set; }
    }
}
