using Cyrenex.SPMigrator.SKModels;
using Newtonsoft.Json;

namespace Cyrenex.SPMigrator.Helper.Common
{
    /// <summary>
    /// A SharePoint connection. Its URLs say which server the clients talk to: the SharePoint
    /// clients send every request to the server at these addresses.
    /// </summary>
    public class Connection
    {
        private bool? _isNew;

        /// <summary>Identifies the connection in the lists and messages that name it.</summary>
        public string Id { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// The blank entry of a connection list, which asks for a new connection when chosen: a
        /// connection with no site URL, unless set otherwise.
        /// </summary>
        [JsonIgnore]
        public bool IsNew
        {
            get => _isNew ?? string.IsNullOrEmpty(SiteUrl);
            set => _isNew = value;
        }

        /// <summary>The name the connection is listed under.</summary>
        public string SiteName { get; set; }

        /// <summary>The site the connection was made to.</summary>
        public string SiteUrl { get; set; }

        /// <summary>The root site of the site collection.</summary>
        public string RootSiteUrl { get; set; }

        public SharePointVersion SPVersion { get; set; }

        /// <summary>The Microsoft 365 sign-ins of a Teams or Microsoft connection; the first one is used.</summary>
        public System.Collections.Generic.List<MicrosoftConnection> MicrosoftConnections { get; set; }

        /// <summary>The connection is to a farm's central administration: its tree starts at the web applications.</summary>
        public bool IsCentralAdmin { get; set; }

        /// <summary>The user name and password the connection signs in with; null for a cookie or token sign-in.</summary>
        public Cyrenex.SPMigrator.SKModels.Credentials.Basic Credentials { get; set; }

        /// <summary>The cookies of a browser (cloud service) sign-in, sent with each request.</summary>
        [JsonIgnore]
        public System.Collections.Generic.List<System.Net.Cookie> Cookies { get; set; }

        /// <summary>The site's address without its path (scheme and host).</summary>
        public string Domain { get; set; }

        public SharePointEnvironment Environment { get; set; }

        /// <summary>SPVersion as text (the version name the connection lists show).</summary>
        public string SharePointVersion { get; set; }

        /// <summary>The version the SharePoint server reports for its server extensions.</summary>
        public string ServerExtentionVersion { get; set; }

        /// <summary>The connection signs in with the access token of its Microsoft sign-in.</summary>
        public bool IsAccessTokenAuth { get; set; }

        public bool IsFormsAuthentication { get; set; }

        /// <summary>The connection signs in with the Windows (network) credentials of the program's user.</summary>
        public bool IsNetworkCredentials { get; set; }
    }
}
