// Stand-in for a SharePoint web (site): its lists, its features, its permission levels, its role
// assignments (own or inherited from the parent web), its default groups and (a site collection's
// root) its administrators, held in memory by
// the SharePoint stand-in server.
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
        /// <summary>The template the web was made from (e.g. "STS#3") and its language (LCID, e.g. 1033).</summary>
        public string WebTemplate { get; set; } = "STS#3";
        public uint Language { get; set; } = 1033;
        /// <summary>Server-relative URL, "/" for the root web.</summary>
        public string ServerRelativeUrl { get; }
        public string Url => Server.BaseUrl + (ServerRelativeUrl == "/" ? string.Empty : ServerRelativeUrl);
        public List<SPList> Lists { get; } = new List<SPList>();
        /// <summary>Features that can be activated here, web and site scoped.</summary>
        public List<SPFeature> Features { get; } = new List<SPFeature>();
        /// <summary>The web's workflows (list and reusable).</summary>
        public List<SPWorkflow> Workflows { get; } = new List<SPWorkflow>();
        /// <summary>The web's site columns.</summary>
        public List<SPField> SiteFields { get; } = new List<SPField>();
        /// <summary>The web's site content types.</summary>
        public List<SPContentType> ContentTypes { get; } = new List<SPContentType>();
        public List<string> RoleDefinitions { get; } = new List<string> { "Full Control", "Design", "Edit", "Contribute", "Read", "View Only", "Limited Access" };

        /// <summary>Whether the web has its own permissions; the root web always has.</summary>
        public bool HasUniqueRoleAssignments { get; set; }
        /// <summary>The web's own role assignments; a web that inherits uses its parent's.</summary>
        public List<SPRoleAssignment> RoleAssignments { get; } = new List<SPRoleAssignment>();
        /// <summary>The site's default groups (owners, members, visitors), null until set up.</summary>
        public SPPrincipal AssociatedOwnerGroup { get; set; }
        public SPPrincipal AssociatedMemberGroup { get; set; }
        public SPPrincipal AssociatedVisitorGroup { get; set; }
        /// <summary>The site collection's administrators (kept on its root web).</summary>
        public List<SPPrincipal> SiteCollectionAdministrators { get; } = new List<SPPrincipal>();
        /// <summary>Whether members (not only owners) may share the site and invite others.</summary>
        public bool MembersCanShare { get; set; } = true;
        /// <summary>The sharing settings of the site collection this web is the root of.</summary>
        public SPSharingSettings Sharing { get; } = new SPSharingSettings();
        /// <summary>The sharing links of the web's files and folders.</summary>
        public List<SPSharingLink> SharingLinks { get; } = new List<SPSharingLink>();
        /// <summary>The requests for access made on the web.</summary>
        public List<SPAccessRequest> AccessRequests { get; } = new List<SPAccessRequest>();

        /// <summary>The nearest web above this one, null for the root web.</summary>
        public SPWeb ParentWeb
        {
            get
            {
                if (ServerRelativeUrl == "/")
                    return null;
                lock (Server.SyncRoot)
                    return Server.Webs.Where(w => w != this && (w.ServerRelativeUrl == "/" || ServerRelativeUrl.StartsWith(w.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase)))
                                      .OrderByDescending(w => w.ServerRelativeUrl.Length).FirstOrDefault();
            }
        }

        /// <summary>The web whose role assignments apply here: this one, or the first parent with its own.</summary>
        public SPWeb FirstUniqueAncestor
        {
            get
            {
                var web = this;
                while (!web.HasUniqueRoleAssignments && web.ParentWeb != null)
                    web = web.ParentWeb;
                return web;
            }
        }

        /// <summary>The role assignments in force on this web.</summary>
        public List<SPRoleAssignment> EffectiveRoleAssignments
        {
            get
            {
                lock (Server.SyncRoot)
                    return FirstUniqueAncestor.RoleAssignments.ToList();
            }
        }

        /// <summary>Stops inheriting; copyRoleAssignments keeps the inherited assignments as the web's own.</summary>
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            lock (Server.SyncRoot)
            {
                if (HasUniqueRoleAssignments)
                    return;
                var inherited = EffectiveRoleAssignments;
                HasUniqueRoleAssignments = true;
                RoleAssignments.Clear();
                if (copyRoleAssignments)
                    RoleAssignments.AddRange(inherited.Select(a => a.Copy()));
            }
        }

        /// <summary>Inherits again from the parent; the web's own assignments are dropped.</summary>
        public void ResetRoleInheritance()
        {
            lock (Server.SyncRoot)
            {
                if (ParentWeb == null)
                    return;
                HasUniqueRoleAssignments = false;
                RoleAssignments.Clear();
            }
        }

        /// <summary>Gives the principal a permission level here; the web must have unique permissions.</summary>
        public void AddRoleAssignment(SPPrincipal principal, string roleDefinition)
        {
            lock (Server.SyncRoot)
            {
                if (!HasUniqueRoleAssignments)
                    throw new InvalidOperationException($"The web '{Title}' inherits its permissions; break inheritance first.");
                string role = RoleDefinitions.FirstOrDefault(r => r.Equals(roleDefinition, StringComparison.OrdinalIgnoreCase))
                              ?? throw new InvalidOperationException($"Permission level '{roleDefinition}' does not exist in the web.");
                SPRoleAssignment.Grant(RoleAssignments, principal, role);
            }
        }

        /// <summary>
        /// Takes the given levels (all of them when roleDefinitions is null) from the principal
        /// here; an assignment left with no level goes. False when the principal had none of them.
        /// </summary>
        public bool RemoveRoleAssignment(SPPrincipal principal, IEnumerable<string> roleDefinitions = null)
        {
            lock (Server.SyncRoot)
            {
                return SPRoleAssignment.Revoke(RoleAssignments, principal, roleDefinitions);
            }
        }

        internal SPWeb(SharePointServer server, string serverRelativeUrl, string title)
        {
            Server = server;
            ServerRelativeUrl = serverRelativeUrl;
            Title = title;
            HasUniqueRoleAssignments = serverRelativeUrl == "/";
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

        /// <summary>Adds a site column; throws when the web has one of that internal name.</summary>
        public SPField AddSiteField(string internalName, string title, string typeAsString, string group = "Custom Columns", bool required = false, string schemaXml = null)
        {
            lock (Server.SyncRoot)
            {
                if (SiteFields.Any(f => f.InternalName.Equals(internalName, StringComparison.OrdinalIgnoreCase)))
                    throw new InvalidOperationException($"A duplicate field name \"{internalName}\" was found.");
                var field = new SPField { InternalName = internalName, Title = title, TypeAsString = typeAsString, Group = group, Required = required, SchemaXml = schemaXml };
                SiteFields.Add(field);
                return field;
            }
        }

        /// <summary>
        /// Adds a site content type (a child of parentId, "0x01" Item by default) linking the named
        /// site columns of this web; throws when the name is taken or a column is missing.
        /// </summary>
        public SPContentType AddContentType(string name, string group = "Custom Content Types", string parentId = "0x01", params string[] fieldNames)
        {
            lock (Server.SyncRoot)
            {
                if (ContentTypes.Any(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    throw new InvalidOperationException($"A content type with the name \"{name}\" already exists.");
                var contentType = new SPContentType { Id = SPContentType.ChildId(parentId), Name = name, Group = group };
                foreach (var fieldName in fieldNames ?? new string[0])
                {
                    var field = SiteFields.FirstOrDefault(f => f.InternalName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                                ?? throw new InvalidOperationException($"Column '{fieldName}' does not exist in the web.");
                    contentType.FieldLinks.Add(new SPFieldLink { FieldId = field.Id, Name = field.InternalName, Required = field.Required });
                }
                ContentTypes.Add(contentType);
                return contentType;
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
