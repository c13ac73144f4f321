using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper.Common
{
    /// <summary>
    /// A SharePoint connection. Its URLs say which server the clients talk to: the SharePoint
    /// clients send every request to the server at these addresses.
    /// </summary>
    public class Connection
    {
        /// <summary>The name the connection is listed under.</summary>
        public string SiteName { get; set; }

        /// <summary>The site the connection was made to.</summary>
        public string SiteUrl { get; set; }

        /// <summary>The root site of the site collection.</summary>
        public string RootSiteUrl { get; set; }

        public SharePointVersion SPVersion { get; set; }
    }
}
