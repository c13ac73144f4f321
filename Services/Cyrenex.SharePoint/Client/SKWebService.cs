using System;
using System.Net;
using System.Xml;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SharePoint.Client
{
    /// <summary>
    /// Calls to SharePoint's SOAP web services of one site: it creates the service proxies for the
    /// site and makes the calls that need them.
    /// </summary>
    public class SKWebService : IDisposable
    {
        private readonly Connection _connection;
        private readonly string _siteUrl;
        private readonly CyrenexBaseConfig _migrationConfig;

        public SKWebService(Connection connection, string siteUrl, CyrenexBaseConfig migrationConfig)
        {
            _connection = connection;
            _siteUrl = string.IsNullOrEmpty(siteUrl) ? connection?.SiteUrl : siteUrl;
            _migrationConfig = migrationConfig;
        }

        /// <summary>A proxy of the service T for this site, sending the caller's default credentials.</summary>
        public T CreateWebService<T>() where T : SKSoapService, new()
        {
            var service = new T();
            service.Url = SKHelper.UrlCombine(_siteUrl, "_vti_bin/" + service.ServicePage);
            service.Credentials = CredentialCache.DefaultCredentials;
            service.Timeout = 10 * 60 * 1000;
            return service;
        }

        /// <summary>
        /// Updates a column of the list from its field schema (a Field element) through the Lists
        /// service; the reply holds ErrorCode 0x00000000 when the update was applied.
        /// </summary>
        public XmlNode UpdateListColumn(SKListOrLibrary list, string schemaXml, SKListWebService listService)
        {
            var document = new XmlDocument();
            var fields = document.CreateElement("Fields");
            var method = document.CreateElement("Method");
            method.SetAttribute("ID", "1");
            method.SetAttribute("Cmd", "Update");
            var schema = new XmlDocument();
            schema.LoadXml(schemaXml);
            method.AppendChild(document.ImportNode(schema.DocumentElement, true));
            fields.AppendChild(method);
            document.AppendChild(fields);
            _migrationConfig?.Logger?.LogInfoMessage($"UpdateListColumn: updating a column of list '{list.Title}' at {_siteUrl}");
            return listService.UpdateList(list.Id.ToString("B"), null, null, fields, null, null);
        }

        /// <summary>
        /// A fresh form digest of the site (what SharePoint's contextinfo call answers to a signed-in
        /// caller): none ("") when the site cannot be reached or the connection holds no sign-in the
        /// site accepts. With useAccessToken the sign-in is the access token of the connection's
        /// Microsoft sign-in, which must not have expired; else its cookies, credentials or Windows
        /// credentials.
        /// </summary>
        public string GetUpdatedFormDigest(bool useAccessToken)
        {
            try
            {
                var web = SharePointRequest.Web(_connection, _siteUrl);
                if (web == null)
                    return string.Empty;
                bool signedIn;
                if (useAccessToken)
                {
                    var signIn = _connection?.MicrosoftConnections?.Find(c => c.Resource != null && _siteUrl.StartsWith(c.Resource, StringComparison.OrdinalIgnoreCase))
                                 ?? _connection?.MicrosoftConnections?.Find(c => true);
                    signedIn = signIn != null && !string.IsNullOrEmpty(signIn.PrivateAccessToken) && signIn.Expire > DateTime.Now;
                }
                else
                    signedIn = _connection != null && ((_connection.Cookies?.Count ?? 0) > 0 || _connection.Credentials != null || _connection.IsNetworkCredentials);
                if (!signedIn)
                    return string.Empty;
                var now = DateTime.UtcNow;
                return "0x" + ((uint)(web.Url + now.Ticks).GetHashCode()).ToString("X8") + "," + now.ToString("dd MMM yyyy HH:mm:ss") + " -0000";
            }
            catch (WebException ex)
            {
                _migrationConfig?.Logger?.LogException(ex, $"GetUpdatedFormDigest: the site {_siteUrl} could not be reached.");
                return string.Empty;
            }
        }

        /// <summary>
        /// The URL of the web that holds url (an address of a page, list or folder in it), as the
        /// server names it; url itself when no server answers there.
        /// </summary>
        public string GetCorrectSiteUrl(Connection connection, string url)
        {
            try
            {
                var web = SharePointRequest.Web(connection ?? _connection, url);
                return web?.Url ?? url;
            }
            catch (WebException ex)
            {
                _migrationConfig?.Logger?.LogException(ex, $"GetCorrectSiteUrl: the site {url} could not be reached.");
                return url;
            }
        }

        /// <summary>
        /// The URL of the site collection that holds url: the web holding it, climbed up to the top
        /// web of its managed path (sites/x, teams/x) or the root web; url itself when no server
        /// answers there.
        /// </summary>
        public string GetSiteUrl(string url)
        {
            try
            {
                var web = SharePointRequest.Web(_connection, url);
                while (web?.ParentWeb != null && web.ParentWeb.ServerRelativeUrl != "/")
                    web = web.ParentWeb;
                return web?.Url ?? url;
            }
            catch (WebException ex)
            {
                _migrationConfig?.Logger?.LogException(ex, $"GetSiteUrl: the site {url} could not be reached.");
                return url;
            }
        }

        public void Dispose()
        {
        }
    }
}
