// Stand-in for a SharePoint list or document library: its settings, fields, items (folders,
// files and plain items) and role assignments (own, or inherited from its web), held in memory by the SharePoint stand-in server. Versions follow
// SharePoint's numbering: major * 512 + minor (1.0 = 512, 1.1 = 513, 0.1 = 1).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharePointHost
{
    public class SPList
    {
        private int _nextItemId = 1;

        public SPWeb Web { get; }
        public Guid Id { get; } = Guid.NewGuid();
        public string Title { get; set; }
        /// <summary>Server-relative URL of the root folder.</summary>
        public string RootFolderUrl { get; }
        public bool IsLibrary { get; }
        public Guid TemplateFeatureId { get; }
        public bool EnableVersioning { get; set; } = true;
        public bool EnableMinorVersions { get; set; }
        public bool EnableModeration { get; set; }
        public bool ForceCheckout { get; set; }
        /// <summary>Kept out of the site's views (SharePoint's own catalogs and lists made hidden).</summary>
        public bool Hidden { get; set; }
        public List<SPField> Fields { get; } = new List<SPField>();
        public List<SPListItem> Items { get; } = new List<SPListItem>();
        /// <summary>The e-mail alerts set on the list (the users they notify).</summary>
        public List<string> Alerts { get; } = new List<string>();
        /// <summary>The event receivers registered on the list (their class names).</summary>
        public List<string> EventReceivers { get; } = new List<string>();
        /// <summary>The list's content types, children of the site content types they were added from.</summary>
        public List<SPContentType> ContentTypes { get; } = new List<SPContentType>();
        /// <summary>The id of the list's default view ("All Items", "All Documents").</summary>
        public Guid DefaultViewId { get; } = Guid.NewGuid();
        public string DefaultViewUrl => RootFolderUrl + (IsLibrary ? "/Forms/AllItems.aspx" : "/AllItems.aspx");
        /// <summary>Whether the list has its own permissions; a new list inherits its web's.</summary>
        public bool HasUniqueRoleAssignments { get; private set; }
        /// <summary>The list's own role assignments; a list that inherits uses its web's.</summary>
        public List<SPRoleAssignment> RoleAssignments { get; } = new List<SPRoleAssignment>();

        /// <summary>The role assignments in force on the list.</summary>
        public List<SPRoleAssignment> EffectiveRoleAssignments
        {
            get
            {
                lock (Sync)
                    return HasUniqueRoleAssignments ? RoleAssignments.ToList() : Web.EffectiveRoleAssignments;
            }
        }

        /// <summary>Stops inheriting; copyRoleAssignments keeps the web's assignments as the list's own.</summary>
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            lock (Sync)
            {
                if (HasUniqueRoleAssignments)
                    return;
                var inherited = Web.EffectiveRoleAssignments;
                HasUniqueRoleAssignments = true;
                RoleAssignments.Clear();
                if (copyRoleAssignments)
                    RoleAssignments.AddRange(inherited.Select(a => a.Copy()));
            }
        }

        /// <summary>Inherits its web's permissions again; the list's own assignments are dropped.</summary>
        public void ResetRoleInheritance()
        {
            lock (Sync)
            {
                HasUniqueRoleAssignments = false;
                RoleAssignments.Clear();
            }
        }

        /// <summary>Gives the principal a permission level of the web on the list; the list must have unique permissions.</summary>
        public void AddRoleAssignment(SPPrincipal principal, string roleDefinition)
        {
            lock (Sync)
            {
                if (!HasUniqueRoleAssignments)
                    throw new InvalidOperationException($"The list '{Title}' inherits its permissions; break inheritance first.");
                string role = Web.RoleDefinitions.FirstOrDefault(r => r.Equals(roleDefinition, StringComparison.OrdinalIgnoreCase))
                              ?? throw new InvalidOperationException($"Permission level '{roleDefinition}' does not exist in the web.");
                SPRoleAssignment.Grant(RoleAssignments, principal, role);
            }
        }

        /// <summary>As SPWeb.RemoveRoleAssignment, on the list's own assignments.</summary>
        public bool RemoveRoleAssignment(SPPrincipal principal, IEnumerable<string> roleDefinitions = null)
        {
            lock (Sync)
            {
                return SPRoleAssignment.Revoke(RoleAssignments, principal, roleDefinitions);
            }
        }

        internal SPList(SPWeb web, string title, string rootFolderUrl, bool isLibrary, Guid templateFeatureId)
        {
            Web = web;
            Title = title;
            RootFolderUrl = rootFolderUrl;
            IsLibrary = isLibrary;
            TemplateFeatureId = templateFeatureId;
            foreach (var name in new[] { "ID", "Title", "Created", "Modified", "Author", "Editor", "FileLeafRef", "FileRef" })
                Fields.Add(new SPField { InternalName = name, Title = name == "FileLeafRef" ? "Name" : name, TypeAsString = FieldTypeOf(name), FromBaseType = true });
        }

        private static string FieldTypeOf(string name)
        {
            switch (name)
            {
                case "ID": return "Counter";
                case "Created":
                case "Modified": return "DateTime";
                case "Author":
                case "Editor": return "User";
                case "FileLeafRef": return "File";
                case "FileRef": return "Lookup";
                default: return "Text";
            }
        }

        private object Sync => Web.Server.SyncRoot;

        public SPField AddField(string internalName, string title, string typeAsString, bool required = false, string schemaXml = null)
        {
            lock (Sync)
            {
                var field = new SPField { InternalName = internalName, Title = title, TypeAsString = typeAsString, Required = required, SchemaXml = schemaXml };
                Fields.Add(field);
                return field;
            }
        }

        /// <summary>
        /// Adds a site content type to the list, as SharePoint does: the list gets a child of it
        /// (the site content type's id, "00" and a guid) and the columns its field links name that
        /// the list lacks, copied from the web's site columns. An added one comes back as it is.
        /// </summary>
        public SPContentType AddContentType(SPContentType siteContentType)
        {
            lock (Sync)
            {
                var existing = ContentTypes.FirstOrDefault(c => c.Name.Equals(siteContentType.Name, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                    return existing;
                var listContentType = siteContentType.CopyAs(SPContentType.ChildId(siteContentType.Id));
                foreach (var link in listContentType.FieldLinks)
                {
                    if (GetField(link.Name) != null)
                        continue;
                    var siteField = Web.SiteFields.FirstOrDefault(f => f.Id == link.FieldId);
                    if (siteField != null)
                        Fields.Add(new SPField { Id = siteField.Id, InternalName = siteField.InternalName, Title = siteField.Title, TypeAsString = siteField.TypeAsString,
                            Required = siteField.Required, SchemaXml = siteField.SchemaXml, Group = siteField.Group, Description = siteField.Description });
                }
                ContentTypes.Add(listContentType);
                return listContentType;
            }
        }

        public SPField GetField(string nameOrTitle)
        {
            lock (Sync)
                return Fields.FirstOrDefault(f => f.InternalName.Equals(nameOrTitle, StringComparison.OrdinalIgnoreCase))
                       ?? Fields.FirstOrDefault(f => string.Equals(f.Title, nameOrTitle, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The items a CAML query returns (see SPCamlQuery).</summary>
        public List<SPListItem> GetItems(string camlQuery) => SPCamlQuery.Run(this, camlQuery);

        public SPListItem GetItemById(int id)
        {
            lock (Sync)
                return Items.FirstOrDefault(i => i.Id == id);
        }

        /// <summary>The folder or file at url (absolute, server-relative or web-relative), or null.</summary>
        public SPListItem GetItemByUrl(string url)
        {
            string path = ResolveUrl(url);
            lock (Sync)
                return Items.FirstOrDefault(i => i.ServerRelativeUrl != null && i.ServerRelativeUrl.Equals(path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Server-relative path for url. A path that does not start with the list's root folder is
        /// taken as relative to the root folder.
        /// </summary>
        public string ResolveUrl(string url)
        {
            string path = Web.ResolvePath(url);
            if (path.Equals(RootFolderUrl, StringComparison.OrdinalIgnoreCase) || path.StartsWith(RootFolderUrl + "/", StringComparison.OrdinalIgnoreCase))
                return path;
            // "Docs/a.txt" given relative to the web resolves as above; a bare "a.txt" or
            // "A/a.txt" is under the root folder.
            string relative = SharePointServer.PathOf(url).TrimStart('/');
            return SPWeb.Combine(RootFolderUrl, relative);
        }

        /// <summary>True when url is the root folder or an existing folder of this list.</summary>
        public bool FolderExists(string url)
        {
            string path = ResolveUrl(url);
            if (path.Equals(RootFolderUrl, StringComparison.OrdinalIgnoreCase))
                return true;
            var item = GetItemByUrl(path);
            return item != null && item.IsFolder;
        }

        private static string ParentOf(string path) => path.Substring(0, Math.Max(0, path.LastIndexOf('/')));

        private SPListItem NewItem(bool isFolder, string path)
        {
            var item = new SPListItem(this, _nextItemId++, isFolder, path);
            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            item.Values["Created"] = now;
            item.Values["Modified"] = now;
            // A plain list item has no file, yet the server gives it a FileRef in the root folder: <id>_.000.
            string fileRef = path ?? RootFolderUrl + "/" + item.Id + "_.000";
            item.Values["FileLeafRef"] = fileRef.Substring(fileRef.LastIndexOf('/') + 1);
            item.Values["FileRef"] = fileRef;
            Items.Add(item);
            return item;
        }

        /// <summary>Creates folder name under parentUrl; the parent must exist. Throws when it is missing or the name is taken.</summary>
        public SPListItem AddFolder(string parentUrl, string name)
        {
            lock (Sync)
            {
                string parent = ResolveUrl(parentUrl);
                if (!FolderExists(parent))
                    throw new InvalidOperationException($"File Not Found. The folder '{parent}' does not exist.");
                string path = SPWeb.Combine(parent, name.Trim('/'));
                if (GetItemByUrl(path) != null)
                    throw new InvalidOperationException($"A file or folder with the name {path} already exists.");
                var folder = NewItem(true, path);
                folder.Values["Title"] = name;
                return folder;
            }
        }

        /// <summary>Adds a plain list item (no file) with the given values.</summary>
        public SPListItem AddItem(IDictionary<string, string> values)
        {
            lock (Sync)
            {
                var item = NewItem(false, null);
                foreach (var v in values)
                    item.Values[v.Key] = v.Value;
                item.SnapshotVersion(EnableVersioning && EnableMinorVersions ? 1 : 512, null);
                return item;
            }
        }

        public bool DeleteItem(int id)
        {
            lock (Sync)
            {
                var item = GetItemById(id);
                if (item == null)
                    return false;
                if (item.IsFolder)
                    Items.RemoveAll(i => i.ServerRelativeUrl != null && i.ServerRelativeUrl.StartsWith(item.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase));
                Items.Remove(item);
                return true;
            }
        }

        /// <summary>
        /// Saves content at url, whose folder must exist. A new file gets its first version (0.1
        /// with minor versions on, else 1.0). A file checked out gets its draft replaced. Any other
        /// existing file gets a new version, or is overwritten in place when versioning is off.
        /// </summary>
        public SPListItem SaveFile(string url, byte[] content, string comment)
        {
            lock (Sync)
            {
                if (!IsLibrary)
                    throw new InvalidOperationException("Files can only be added to a document library.");
                string path = ResolveUrl(url);
                if (!FolderExists(ParentOf(path)))
                    throw new InvalidOperationException($"File Not Found. The folder '{ParentOf(path)}' does not exist.");
                var item = GetItemByUrl(path);
                if (item == null)
                {
                    item = NewItem(false, path);
                    item.Values["Title"] = string.Empty;
                    item.File = new SPFile { Content = content };
                    item.SnapshotVersion(EnableVersioning && EnableMinorVersions ? 1 : 512, comment);
                    if (ForceCheckout)
                        item.File.CheckedOut = true;
                    return item;
                }
                if (item.IsFolder)
                    throw new InvalidOperationException($"A folder with the name {path} already exists.");
                item.File.Content = content;
                item.Values["Modified"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                if (item.File.CheckedOut)
                    return item;
                if (!EnableVersioning)
                    item.OverwriteCurrentVersion(comment);
                else
                    item.SnapshotVersion(EnableMinorVersions ? item.UIVersion + 1 : NextMajor(item.UIVersion), comment);
                return item;
            }
        }

        public static int NextMajor(int uiVersion) => (uiVersion / 512 + 1) * 512;
    }

    public class SPField
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string InternalName { get; set; }
        public string Title { get; set; }
        public string TypeAsString { get; set; }
        public bool Required { get; set; }
        public string SchemaXml { get; set; }
        /// <summary>True for the fields every list has (ID, Title, Created ...).</summary>
        public bool FromBaseType { get; set; }
        /// <summary>The group a site column is listed under ("Custom Columns" ...).</summary>
        public string Group { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; set; }
    }
}
