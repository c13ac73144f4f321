// Stand-in for a SharePoint server (farm or tenant). It is not SharePoint: it holds webs, lists,
// fields, items, files with their versions, role assignments and features in memory, and answers
// the requests the SharePoint clients make. A server is started at a base address chosen by the
// caller (for example http://127.0.0.1:5011); clients find it from the URL their connection holds. A browser reaches its
// sign-in page over HTTP once Listen is called (SharePointServer.Http.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace SharePointHost
{
    public partial class SharePointServer
    {
        private static readonly Dictionary<string, SharePointServer> Running = new Dictionary<string, SharePointServer>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Every read and change of this server's data takes this lock.</summary>
        public object SyncRoot { get; } = new object();

        public string BaseUrl { get; }
        public List<SPWeb> Webs { get; } = new List<SPWeb>();
        public List<SPPrincipal> Principals { get; } = new List<SPPrincipal>();
        /// <summary>The tenant's sharing settings: the most a site collection may allow.</summary>
        public SPSharingSettings TenantSharing { get; } = new SPSharingSettings { SharingCapability = "ExternalUserAndGuestSharing", DefaultSharingLinkType = "Internal", DefaultLinkPermission = "Edit" };
        /// <summary>The farm's (tenant's) managed metadata term store.</summary>
        public SPTermStore TermStore { get; } = new SPTermStore();
        /// <summary>The web application's managed paths (wildcard inclusions) site collections are made under.</summary>
        public List<string> ManagedPaths { get; } = new List<string> { "sites", "teams" };
        /// <summary>The farm's quota templates a new site collection may take (none until a test adds some).</summary>
        public List<string> QuotaTemplates { get; } = new List<string>();
        /// <summary>The web templates the server offers (English ones, as a new farm or tenant has them).</summary>
        public List<SPWebTemplate> WebTemplates { get; } = new List<SPWebTemplate>
        {
            new SPWebTemplate("STS#0", "Team Site"), new SPWebTemplate("STS#1", "Blank Site"), new SPWebTemplate("STS#3", "Team site (no Microsoft 365 group)"),
            new SPWebTemplate("BLOG#0", "Blog"), new SPWebTemplate("PROJECTSITE#0", "Project Site"), new SPWebTemplate("COMMUNITY#0", "Community Site"),
            new SPWebTemplate("BDR#0", "Document Center"), new SPWebTemplate("SITEPAGEPUBLISHING#0", "Communication site"),
            new SPWebTemplate("APP#0", "App Template", isHidden: true), new SPWebTemplate("GROUP#0", "Team site", isHidden: true)
        };

        private SharePointServer(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
        }

        /// <summary>
        /// Starts a server answering for the authority of baseUrl (scheme, host and port); a server
        /// already running there is replaced. The root web "/" exists from the start.
        /// </summary>
        public static SharePointServer Start(string baseUrl)
        {
            var server = new SharePointServer(baseUrl);
            server.AddWeb("/", "Root");
            lock (Running)
                Running[AuthorityOf(baseUrl)] = server;
            return server;
        }

        public void Stop()
        {
            lock (Running)
            {
                string key = AuthorityOf(BaseUrl);
                if (Running.TryGetValue(key, out var s) && s == this)
                    Running.Remove(key);
            }
            try { _listener?.Stop(); _listener?.Close(); } catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// The server answering for the authority of url. Like a request to a host nobody listens
        /// on, an unknown address fails with a connect-failure WebException.
        /// </summary>
        public static SharePointServer At(string url)
        {
            lock (Running)
            {
                if (!string.IsNullOrEmpty(url) && Running.TryGetValue(AuthorityOf(url), out var server))
                    return server;
            }
            throw new WebException($"Unable to connect to the remote server ({url})", WebExceptionStatus.ConnectFailure);
        }

        private static string AuthorityOf(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : url ?? string.Empty;
        }

        /// <summary>Server-relative path of an absolute or server-relative URL, unescaped, no trailing '/'.</summary>
        public static string PathOf(string url)
        {
            if (string.IsNullOrEmpty(url))
                return "/";
            string path = Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https") ? uri.AbsolutePath : url.Split('?')[0];
            path = Uri.UnescapeDataString(path).Replace('\\', '/');
            if (!path.StartsWith("/"))
                path = "/" + path;
            path = path.TrimEnd('/');
            return path.Length == 0 ? "/" : path;
        }

        public SPWeb AddWeb(string serverRelativeUrl, string title)
        {
            lock (SyncRoot)
            {
                var web = new SPWeb(this, PathOf(serverRelativeUrl), title);
                Webs.Add(web);
                return web;
            }
        }

        /// <summary>The web whose URL is the longest prefix of url (the root web at least).</summary>
        public SPWeb GetWeb(string url)
        {
            string path = PathOf(url);
            lock (SyncRoot)
            {
                return Webs.Where(w => w.ServerRelativeUrl == "/" || path.Equals(w.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)
                                       || path.StartsWith(w.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase))
                           .OrderByDescending(w => w.ServerRelativeUrl.Length).FirstOrDefault();
            }
        }

        /// <summary>The web at exactly this URL, or null.</summary>
        public SPWeb FindWeb(string url)
        {
            string path = PathOf(url);
            lock (SyncRoot)
                return Webs.FirstOrDefault(w => w.ServerRelativeUrl.Equals(path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Login name of the account the clients are signed in with.</summary>
        public string CurrentUserLoginName { get; set; } = "i:0#.f|membership|admin@contoso.com";

        /// <summary>The signed-in account (added on first use).</summary>
        public SPPrincipal CurrentUser => EnsurePrincipal(CurrentUserLoginName, false);

        private int _nextPrincipalId = 1;

        public SPPrincipal AddUser(string loginName, string displayName, string email)
        {
            lock (SyncRoot)
            {
                var user = new SPPrincipal { Id = _nextPrincipalId++, LoginName = loginName, Title = displayName, Email = email, IsGroup = false };
                Principals.Add(user);
                return user;
            }
        }

        public SPPrincipal AddGroup(string name)
        {
            lock (SyncRoot)
            {
                var group = new SPPrincipal { Id = _nextPrincipalId++, LoginName = name, Title = name, IsGroup = true };
                Principals.Add(group);
                return group;
            }
        }

        /// <summary>
        /// Finds a principal by login name, display name or email, ignoring case; an unknown user
        /// or group is added, as SharePoint's EnsureUser would for a valid account.
        /// </summary>
        public SPPrincipal EnsurePrincipal(string name, bool isGroup)
        {
            lock (SyncRoot)
            {
                var found = ResolvePrincipal(name, isGroup);
                if (found != null)
                    return found;
                return isGroup ? AddGroup(name) : AddUser(name, name, name.Contains("@") ? name : null);
            }
        }

        public SPPrincipal ResolvePrincipal(string name, bool isGroup)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;
            name = name.Trim();
            lock (SyncRoot)
            {
                return Principals.FirstOrDefault(p => p.IsGroup == isGroup &&
                    (name.Equals(p.LoginName, StringComparison.OrdinalIgnoreCase) || name.Equals(p.Title, StringComparison.OrdinalIgnoreCase)
                     || name.Equals(p.Email, StringComparison.OrdinalIgnoreCase)
                     || (p.LoginName != null && p.LoginName.EndsWith("|" + name, StringComparison.OrdinalIgnoreCase))));
            }
        }
    }

    public class SPPrincipal
    {
        public int Id { get; set; }
        public string LoginName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public bool IsGroup { get; set; }
        /// <summary>A group's users.</summary>
        public List<SPPrincipal> Members { get; } = new List<SPPrincipal>();
        /// <summary>A group's owner (a user or a group), who may manage it.</summary>
        public SPPrincipal Owner { get; set; }
        public string Description { get; set; }
        public bool OnlyAllowMembersViewMembership { get; set; } = true;
        public bool AllowMembersEditMembership { get; set; }
        public bool AllowRequestToJoinLeave { get; set; }
        public bool AutoAcceptRequestToJoinLeave { get; set; }
        public string RequestToJoinLeaveEmailSetting { get; set; }
        /// <summary>The account is gone from the directory (deleted or blocked) while the site still lists it.</summary>
        public bool IsAccountDisabled { get; set; }
    }
}
