using System;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;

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

        public void Dispose()
        {
        }
    }
}
