// Stand-in for a SharePoint web (site): its lists, its features and its permission levels, held
// in memory by the SharePoint stand-in server.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharePointHost
{
    public class SPWeb
    {
        public SharePointServer Server { get; }
        public Guid Id { get; } = Guid.NewGuid();
        public string Title { get; set; }
        /// <summary>Server-relative URL, "/" for the root web.</summary>
        public string ServerRelativeUrl { get; }
        public string Url => Server.BaseUrl + (ServerRelativeUrl == "/" ? string.Empty : ServerRelativeUrl);
        public List<SPList> Lists { get; } = new List<SPList>();
        /// <summary>Features that can be activated here, web and site scoped.</summary>
        public List<SPFeature> Features { get; } = new List<SPFeature>();
        public List<string> RoleDefinitions { get; } = new List<string> { "Full Control", "Design", "Edit", "Contribute", "Read", "View Only", "Limited Access" };

        internal SPWeb(SharePointServer server, string serverRelativeUrl, string title)
        {
            Server = server;
            ServerRelativeUrl = serverRelativeUrl;
            Title = title;
        }

        /// <summary>Adds a list; listUrl is relative to the web ("Shared Documents", "Lists/Tasks").</summary>
        public SPList AddList(string title, string listUrl, bool isLibrary, Guid templateFeatureId = default(Guid))
        {
            lock (Server.SyncRoot)
            {
                var list = new SPList(this, title, Combine(ServerRelativeUrl, listUrl.Trim('/')), isLibrary, templateFeatureId);
                Lists.Add(list);
                return list;
            }
        }

        public SPList GetListById(Guid id)
        {
            lock (Server.SyncRoot)
                return Lists.FirstOrDefault(l => l.Id == id);
        }

        /// <summary>
        /// The list whose root folder is listUrl (absolute, server-relative or web-relative), or
        /// whose title is listUrl; null when there is none.
        /// </summary>
        public SPList GetListByUrl(string listUrl)
        {
            if (string.IsNullOrEmpty(listUrl))
                return null;
            string path = ResolvePath(listUrl);
            lock (Server.SyncRoot)
            {
                return Lists.FirstOrDefault(l => l.RootFolderUrl.Equals(path, StringComparison.OrdinalIgnoreCase))
                       ?? Lists.FirstOrDefault(l => l.Title.Equals(listUrl.Trim('/'), StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>The list holding the item at url (its root folder is a prefix of the path).</summary>
        public SPList GetListForUrl(string url)
        {
            string path = ResolvePath(url);
            lock (Server.SyncRoot)
            {
                return Lists.Where(l => path.Equals(l.RootFolderUrl, StringComparison.OrdinalIgnoreCase) || path.StartsWith(l.RootFolderUrl + "/", StringComparison.OrdinalIgnoreCase))
                            .OrderByDescending(l => l.RootFolderUrl.Length).FirstOrDefault();
            }
        }

        /// <summary>
        /// Server-relative path of url: absolute URLs and paths under this web are kept, anything
        /// else is taken as relative to this web.
        /// </summary>
        public string ResolvePath(string url)
        {
            if (string.IsNullOrEmpty(url))
                return ServerRelativeUrl;
            string path = SharePointServer.PathOf(url);
            bool absolute = Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https");
            if (absolute || ServerRelativeUrl == "/" || path.Equals(ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase))
                return path;
            return Combine(ServerRelativeUrl, path.TrimStart('/'));
        }

        /// <summary>
        /// Activates a feature of this web; the lists it provisions are created. False when the
        /// feature is unknown here or already active.
        /// </summary>
        public bool ActivateFeature(Guid featureId)
        {
            lock (Server.SyncRoot)
            {
                var feature = Features.FirstOrDefault(f => f.Id == featureId);
                if (feature == null || feature.IsActive)
                    return false;
                feature.IsActive = true;
                foreach (var list in feature.ProvisionsLists)
                    if (GetListByUrl(list.Item2) == null)
                        AddList(list.Item1, list.Item2, list.Item3, featureId);
                return true;
            }
        }

        public static string Combine(string a, string b)
        {
            if (string.IsNullOrEmpty(b))
                return a;
            return (a ?? string.Empty).TrimEnd('/') + "/" + b.TrimStart('/');
        }
    }

    public class SPFeature
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>"Web" or "Site".</summary>
        public string Scope { get; set; } = "Web";
        public bool IsHidden { get; set; }
        public bool IsActive { get; set; }
        /// <summary>Lists this feature creates when it is activated (title, web-relative URL, library or not).</summary>
        public List<Tuple<string, string, bool>> ProvisionsLists { get; } = new List<Tuple<string, string, bool>>();
    }
}
