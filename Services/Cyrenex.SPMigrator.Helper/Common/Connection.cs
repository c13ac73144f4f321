using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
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

        /// <summary>A Microsoft 365 account's entry (it has accounts and no site URL of its own).</summary>
        [JsonIgnore]
        public bool IsMicrosoftConnection => string.IsNullOrEmpty(SiteUrl) && MicrosoftConnections != null && MicrosoftConnections.Count > 0;

        /// <summary>The tenant of a Microsoft 365 account's entry, and when the account signed in.</summary>
        public string TenantName { get; set; }
        public System.DateTime ConnectedDate { get; set; }

        /// <summary>The connection list's row menu is open.</summary>
        [JsonIgnore]
        public bool IsMenuButtonChecked { get; set; }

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

        /// <summary>The cookies of a browser (cloud service) sign-in, sent with each request; a scheduled job keeps them.</summary>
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
    
        /// <summary>
        /// Redeems an authorization code of auth's app for a token of resource (Graph when none) and
        /// keeps that sign-in, in place of one held for the same resource. With siteUrl, a token for
        /// the site's SharePoint (its scheme and host) is got with the new refresh token and kept too.
        /// The sign-ins keep the connection's account and password.
        /// </summary>
        public async Task AddOrUpdateMicrosoftConnections(OAuth2 auth, string code, string resource = null, string siteUrl = null)
        {
            var signIn = await auth.GetAuthContextAsync(new AuthorizeParameters { Code = code, Resource = resource ?? OAuth2.GraphResource });
            AddOrReplaceMicrosoftConnection(signIn);
            if (!string.IsNullOrEmpty(siteUrl))
            {
                var siteSignIn = await auth.GetAuthContextAsync(new AuthorizeParameters { RefreshToken = signIn.PrivateRefreshToken, Resource = SKHelper.GetDomianUrl(siteUrl), TenantId = signIn.TenantId });
                AddOrReplaceMicrosoftConnection(siteSignIn);
            }
        }

        private void AddOrReplaceMicrosoftConnection(MicrosoftConnection signIn)
        {
            if (Credentials != null)
            {
                signIn.DisplayableId = signIn.DisplayableId ?? Credentials.UserName;
                signIn.Password = Credentials.Password;
            }
            if (MicrosoftConnections == null)
                MicrosoftConnections = new System.Collections.Generic.List<MicrosoftConnection>();
            int index = MicrosoftConnections.FindIndex(c => string.Equals(c.Resource ?? OAuth2.GraphResource, signIn.Resource, System.StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
                MicrosoftConnections[index] = signIn;
            else
                MicrosoftConnections.Add(signIn);
        }

        /// <summary>
        /// The sign-in for Microsoft Graph: the one held (refreshed when its token expired), else one
        /// got with the refresh token of the first sign-in and kept. No sign-in at all throws.
        /// </summary>
        public async Task<MicrosoftConnection> GetGraphAuthContext()
        {
            var first = MicrosoftConnections?.FirstOrDefault() ?? throw new System.InvalidOperationException("The connection holds no Microsoft sign-in.");
            var graph = MicrosoftConnections.FirstOrDefault(c => string.Equals(c.Resource ?? OAuth2.GraphResource, OAuth2.GraphResource, System.StringComparison.OrdinalIgnoreCase));
            if (graph != null)
            {
                if (await graph.IsExpired(graph.MigrationModule))
                    throw new System.InvalidOperationException($"The Microsoft sign-in of {graph.DisplayableId} expired; sign in again.");
                return graph;
            }
            graph = await Task.Run(() => first.NewConnectionForResource(Credentials?.UserName, Credentials?.Password, OAuth2.GraphResource, first.AuthenticationModule, first.MigrationModule));
            AddOrReplaceMicrosoftConnection(graph);
            return graph;
        }

        /// <summary>A copy of this connection (same site, sign-in and saved values), so a screen can swap its source and target.</summary>
        public Connection Clone()
        {
            return (Connection)MemberwiseClone();
        }
    }
}
