using System;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;

namespace Cyrenex.SharePoint.Client
{
    /// <summary>
    /// Remote procedure calls to a SharePoint server (its version, its sign-in page), sent with one
    /// connection. A server nobody answers at fails the call.
    /// </summary>
    public class SKRemoteCall : IDisposable
    {
        private readonly Connection _connection;
        private readonly CyrenexBaseConfig _config;

        public SKRemoteCall(Connection connection, CyrenexBaseConfig config)
        {
            _connection = connection;
            _config = config;
        }

        /// <summary>
        /// The version of the SharePoint at siteUrl: the server must answer there; the version is
        /// the one the connection was made for.
        /// </summary>
        public SharePointVersion GetSharePointVersion(string siteUrl, bool throwOnMissingSite)
        {
            var web = SharePointRequest.Web(_connection, siteUrl);
            if (throwOnMissingSite && web.Server.FindWeb(siteUrl) == null)
                throw new InvalidOperationException($"The site {siteUrl} does not exist.");
            return _connection?.SPVersion ?? SharePointVersion.SPO;
        }

        /// <summary>
        /// Where the site at siteUrl sends a browser to sign in (the identity platform's sign-in page
        /// for the site's SharePoint) and the domain its sign-in cookies are set for. The server must
        /// answer at siteUrl.
        /// </summary>
        public SKKeyValuePair<Uri, string> GetAuthenticationPage(string siteUrl)
        {
            var web = SharePointRequest.Web(_connection, siteUrl);
            if (web == null)
                return null;
            var page = new SharePointAuth().GetAuthorizeUrl("common/oauth2", SKHelper.GetDomianUrl(siteUrl).TrimEnd('/') + "/.default");
            return new SKKeyValuePair<Uri, string> { Key = new Uri(page), Value = SKHelper.GetCookieDomainForOnline(siteUrl) };
        }

        public void Dispose()
        {
        }
    }
}
