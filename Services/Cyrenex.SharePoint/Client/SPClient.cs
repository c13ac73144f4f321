using System;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SharePoint.Client
{
    /// <summary>
    /// Calls about one SharePoint site sent with one connection (the browser sign-in's cookies):
    /// which kind of SharePoint answers there and who is signed in. A server nobody answers at
    /// fails the call.
    /// </summary>
    public class SPClient : IDisposable
    {
        private readonly Connection _connection;
        private readonly string _siteUrl;
        private readonly CyrenexBaseConfig _config;

        public SPClient(Connection connection, string siteUrl, CyrenexBaseConfig config)
        {
            _connection = connection;
            _siteUrl = string.IsNullOrEmpty(siteUrl) ? connection?.SiteUrl : siteUrl;
            _config = config;
        }

        /// <summary>
        /// Whether the site is on SharePoint Online: the server must answer at the site, and
        /// SharePoint Online sites are served from Microsoft's SharePoint hosts ("tenant.sharepoint.com",
        /// and the national clouds' sharepoint.us/.de/.cn hosts).
        /// </summary>
        public bool IsSharePointOnline()
        {
            var web = SharePointRequest.Web(_connection, _siteUrl);
            if (web == null || !Uri.TryCreate(_siteUrl, UriKind.Absolute, out var uri))
                return false;
            string host = uri.Host.ToLowerInvariant();
            bool online = host.EndsWith(".sharepoint.com") || host.EndsWith(".sharepoint.us") || host.EndsWith(".sharepoint-mil.us")
                          || host.EndsWith(".sharepoint.de") || host.EndsWith(".sharepoint.cn");
            _config?.Logger?.LogInfoMessage($"IsSharePointOnline: {_siteUrl} is {(online ? "on SharePoint Online" : "not on SharePoint Online")}.");
            return online;
        }

        /// <summary>The account signed in to the site.</summary>
        public SKUser GetCurrentUser()
        {
            var web = SharePointRequest.Web(_connection, _siteUrl);
            var user = web.Server.CurrentUser;
            return new SKUser { ID = user.Id, Name = user.Title, LoginName = user.LoginName, Email = user.Email };
        }

        public void Dispose()
        {
        }
    }
}
