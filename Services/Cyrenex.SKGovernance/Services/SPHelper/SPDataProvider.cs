/*
 * Reads governance data from the SharePoint host model that SharePointServer.At returns for a URL,
 * and maps its webs, lists, items and role assignments onto the governance models. Most public
 * methods run their work on Task.Run and find the site collection through SiteCollectionRoot,
 * which picks the longest site collection root path that contains the web's path. All except
 * GetSite and GetCurrentUser read the server while holding its SyncRoot lock. Audit rows are built
 * per item from its Created and Modified values, then filtered and sorted, and SearchAuditReports
 * searches and pages that list for the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;

namespace Cyrenex.SKGovernance.Services.SPHelper
{
    /// <summary>
    /// Reads governance data from the SharePoint server at the connection's URLs. A site collection
    /// is the root web ("/") or a web at /sites/{name} or /teams/{name}; its id is its root web's id.
    /// </summary>
    public class SPDataProvider : ISPDataProvider
    {
        /// <summary>
        /// GetSite tries again only while retryCount is below this. Starting from 0, attempts run
        /// with counts 0, 1 and 2, and a WebException at count 2 reaches the caller, so there are
        /// at most three attempts.
        /// </summary>
        private const int MaxRetries = 2;
        /// <summary>
        /// Matches exactly one segment under /sites or /teams, ignoring case. "/sites/hr" matches,
        /// but "/sites/hr/sub" and "/sites/" do not.
        /// </summary>
        private static readonly Regex SiteCollectionPath = new Regex("^/(sites|teams)/[^/]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// May be null. Logging and the cancellation checks go through ?. and are skipped when it
        /// is null.
        /// </summary>
        private readonly GovernanceConfigPackage _governanceConfig;

        public SPDataProvider(GovernanceConfigPackage governanceConfig)
        {
            _governanceConfig = governanceConfig;
        }

        public async Task<Resource> GetSite(Connection connection, int retryCount)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Prefers SiteUrl and falls back to RootSiteUrl when SiteUrl is null or empty.
                    string url = string.IsNullOrEmpty(connection.SiteUrl) ? connection.RootSiteUrl : connection.SiteUrl;
                    var server = SharePointServer.At(url);
                    // SiteCollectionRoot throws a WebException (404) for a path no web is at, so
                    // the filter below retries an unknown site as well as a connection failure.
                    var root = SiteCollectionRoot(server, SharePointServer.PathOf(url));
                    return ToResource(root);
                });
            }
            catch (WebException ex) when (retryCount < MaxRetries)
            {
                // The server may not answer at once; a connect failure is tried again.
                _governanceConfig?.Logger?.LogInfoMessage($"[GetSite] retry {retryCount + 1}: {ex.Message}");
                // Recursion with the count raised by one. A first failure at 0 retries at 1, and a
                // second failure retries at 2.
                return await GetSite(connection, retryCount + 1);
            }
        }

        public Task<Resource> GetSite(Connection connection, UpdateOption updateOption)
        {
            // Always starts the retry count at 0, so the full MaxRetries retries apply.
            return GetSite(connection, 0);
        }

        public async Task<MicrosoftUser> GetCurrentUser(MicrosoftConnection microsoftConnection)
        {
            using (var client = new Cyrenex.SPMigrator.GraphClient.TeamsClient(microsoftConnection, _governanceConfig))
            {
                var user = await client.GetCurrentUser();
                // Only the first organization entry is read; when Graph returns none, organization
                // is null.
                var organization = (await client.GetCollectionAsync("organization")).FirstOrDefault();
                // The tenant id falls back first to the organization's id and then to the id the
                // connection holds. The user's own TenantId is kept when it is set.
                if (string.IsNullOrEmpty(user.TenantId))
                    user.TenantId = (string)organization?["id"] ?? microsoftConnection.TenantId;
                // Null when no organization was returned.
                user.TenantName = (string)organization?["displayName"];
                return user;
            }
        }

        public Task<bool> IsCurrentUserSiteAdmin(Connection connection, string siteUrl)
        {
            return Task.Run(() =>
            {
                // Falls back to the connection's SiteUrl when siteUrl is null or empty.
                string url = string.IsNullOrEmpty(siteUrl) ? connection.SiteUrl : siteUrl;
                var server = SharePointServer.At(url);
                lock (server.SyncRoot)
                {
                    var root = SiteCollectionRoot(server, SharePointServer.PathOf(url));
                    var me = server.CurrentUser;
                    // True when some effective assignment on the root web grants "Full Control"
                    // (ignoring case) to the current user, or to a group whose Members contain
                    // that user. Only the group's direct Members list is checked.
                    return root.EffectiveRoleAssignments.Any(a =>
                        a.Roles.Any(r => r.Equals("Full Control", StringComparison.OrdinalIgnoreCase))
                        && (a.Principal == me || (a.Principal != null && a.Principal.IsGroup && a.Principal.Members.Contains(me))));
                }
            });
        }

        public Task<List<Resource>> GetSiteCollectionsAsync(Connection connection)
        {
            return Task.Run(() =>
            {
                // Prefers RootSiteUrl here (the reverse of GetSite), falling back to SiteUrl.
                var server = SharePointServer.At(string.IsNullOrEmpty(connection.RootSiteUrl) ? connection.SiteUrl : connection.RootSiteUrl);
                lock (server.SyncRoot)
                    return server.Webs.Where(IsSiteCollectionRoot).Select(ToResource).ToList();
            });
        }

        public Task<SiteCollectionData> ReadSiteCollectionAsync(Connection connection, string siteColUrl)
        {
            return Task.Run(() =>
            {
                // Falls back to the connection's SiteUrl when siteColUrl is null or empty.
                string url = string.IsNullOrEmpty(siteColUrl) ? connection.SiteUrl : siteColUrl;
                var server = SharePointServer.At(url);
                lock (server.SyncRoot)
                {
                    var root = SiteCollectionRoot(server, SharePointServer.PathOf(url));
                    // Every web whose enclosing root is this root, the root itself included, so
                    // WebsCount below counts the root web too.
                    var webs = server.Webs.Where(w => SiteCollectionRoot(server, w.ServerRelativeUrl) == root).ToList();
                    // SharingCapability falls back to Disabled when the host's text does not parse
                    // as a SharingCapabilities name.
                    var data = new SiteCollectionData
                    {
                        Site = new SPO365TenantSite
                        {
                            SiteId = root.Id,
                            Title = root.Title,
                            Url = root.Url,
                            SPSiteObject = SharePointSiteObject.Site,
                            Template = root.WebTemplate,
                            Language = (int)root.Language,
                            SharingCapability = Enum.TryParse(root.Sharing.SharingCapability, out SharingCapabilities sharing) ? sharing : SharingCapabilities.Disabled,
                            WebsCount = webs.Count,
                            LastSyncDate = DateTime.UtcNow
                        }
                    };
                    foreach (var web in webs)
                    {
                        // Checked once per web. A cancelled run throws OperationCanceledException
                        // and leaves data unreturned.
                        _governanceConfig?.CancellationToken.ThrowIfCancellationRequested();
                        var lists = web.Lists.Select(ReadList).ToList();
                        // The web's own content types are added with a null list, so their Scope
                        // is the web's URL. The list content types on the next line take the
                        // list's root folder URL.
                        data.ContentTypes.AddRange(web.ContentTypes.Select(c => ReadContentType(c, root, web, null)));
                        data.ContentTypes.AddRange(web.Lists.SelectMany(l => l.ContentTypes.Select(c => ReadContentType(c, root, web, l))));
                        data.Lists.AddRange(lists);
                        data.Webs.Add(new SPO365Web
                        {
                            Id = web.Id,
                            SiteId = root.Id,
                            Title = web.Title,
                            Url = web.Url,
                            WebTemplate = web.WebTemplate,
                            Language = (int)web.Language,
                            ListsCount = lists.Count(l => !l.IsLibrary),
                            LibraryCount = lists.Count(l => l.IsLibrary),
                            ItemsCount = lists.Sum(l => l.ItemCount)
                        });
                        // The site's (those in force on its root web) and the uniquely-permissioned
                        // webs' own role assignments, at the web's address, as the web and permission
                        // reports read them.
                        if (web == root || web.HasUniqueRoleAssignments)
                            data.RoleAssignments.AddRange((web == root ? web.EffectiveRoleAssignments : web.RoleAssignments).Select(r => new SKMRoleAssignment
                            {
                                ObjectUrl = web.Url,
                                PrincipalName = r.Principal.LoginName,
                                IsGroup = r.Principal.IsGroup,
                                RoleDefinitions = r.Roles.ToList(),
                                HasUniqueRoleAssignments = true
                            }));
                        // Only items with unique permissions add assignments. An item without a
                        // server-relative URL is addressed as its list's root folder plus
                        // "/{id}_.000", the same form AuditRow uses for ObjectId.
                        foreach (var item in web.Lists.SelectMany(l => l.Items).Where(i => i.HasUniqueRoleAssignments))
                            data.RoleAssignments.AddRange(item.RoleAssignments.Select(r => new SKMRoleAssignment
                            {
                                ObjectUrl = item.ServerRelativeUrl ?? $"{item.List.RootFolderUrl}/{item.Id}_.000",
                                PrincipalName = r.Principal.LoginName,
                                IsGroup = r.Principal.IsGroup,
                                RoleDefinitions = r.Roles.ToList()
                            }));
                    }
                    // The sum of each list's Size, which ReadList computes from its files' content
                    // lengths.
                    data.Site.StorageUsed = data.Lists.Sum(l => l.Size);
                    // The site collection's users: those its webs and items give permissions to, and the members of the groups given them.
                    var assigned = webs.SelectMany(w => w.RoleAssignments).Concat(webs.SelectMany(w => w.Lists).SelectMany(l => l.Items).SelectMany(i => i.RoleAssignments))
                        .Select(a => a.Principal).ToList();
                    // Principals are de-duplicated as objects, not by login name. A login name
                    // containing "#ext#" (any case) marks the user external, and a null login name
                    // is never external.
                    data.Users = assigned.Concat(assigned.SelectMany(p => p.Members)).Where(p => !p.IsGroup).Distinct().Select(p => new SMUser
                    {
                        LoginName = p.LoginName,
                        Title = p.Title,
                        Email = p.Email,
                        IsExternal = p.LoginName != null && p.LoginName.IndexOf("#ext#", StringComparison.OrdinalIgnoreCase) >= 0
                    }).ToList();
                    // Its groups: those its webs and items give permissions to, with their users.
                    data.Groups = assigned.Where(p => p.IsGroup).Distinct().Select(p => new SMGroup
                    {
                        LoginName = p.LoginName,
                        Title = p.Title,
                        Users = data.Users.Where(u => p.Members.Any(m => m.LoginName == u.LoginName)).ToList()
                    }).ToList();
                    // Its documents: the files of its libraries, with their author and last change.
                    data.Documents = webs.SelectMany(w => w.Lists).Where(l => l.IsLibrary).SelectMany(l => l.Items)
                        .Where(i => !i.IsFolder && i.File != null).Select(i => ReadDocument(server, root, i)).ToList();
                    return data;
                }
            });
        }

        /// <summary>
        /// SharePoint keeps no audit log the data collection stores, so the rows come from what the
        /// server records on each item: its creation ("Created", by "Author") and, when it changed
        /// since, its last change ("Modified", by "Editor"). Other activities (views, sharing,
        /// permission changes) are not recorded there and give no rows.
        /// </summary>
        public Task<List<AuditReportView>> GetAuditReports(List<SMResource> resources, AuditFilter auditFilter)
        {
            return Task.Run(() =>
            {
                // The filter's period as from/to bounds, taken relative to the current UTC time.
                // Both bounds are inclusive in the filter below.
                var (from, to) = Analytics.AuditPeriod.Of(auditFilter, DateTime.UtcNow);
                var rows = new List<AuditReportView>();
                // Uses each resource's SiteUrl, or its Url when SiteUrl is empty, drops empty
                // URLs, and removes duplicates ignoring case. A site listed twice with different
                // casing is therefore read once.
                var urls = (resources ?? new List<SMResource>()).Select(r => string.IsNullOrEmpty(r.SiteUrl) ? r.Url : r.SiteUrl)
                    .Where(u => !string.IsNullOrEmpty(u)).Distinct(StringComparer.OrdinalIgnoreCase);
                foreach (var url in urls)
                {
                    var server = SharePointServer.At(url);
                    lock (server.SyncRoot)
                    {
                        var root = SiteCollectionRoot(server, SharePointServer.PathOf(url));
                        foreach (var web in server.Webs.Where(w => SiteCollectionRoot(server, w.ServerRelativeUrl) == root))
                            foreach (var list in web.Lists)
                                foreach (var item in list.Items)
                                {
                                    // Checked per item, so a long read can stop part way through a
                                    // site.
                                    _governanceConfig?.CancellationToken.ThrowIfCancellationRequested();
                                    var created = AuditRow(item, root, web, list, "Created", "Author", true);
                                    var modified = AuditRow(item, root, web, list, "Modified", "Editor", false);
                                    if (created != null) rows.Add(created);
                                    // The change row is kept only when it is later than the
                                    // creation row. For example, Created 10:00 with Modified 10:00
                                    // gives one row, while Modified 11:00 gives two rows. When
                                    // Created is missing or unparsable, the Modified row stands
                                    // alone.
                                    if (modified != null && (created == null || modified.CreationTime > created.CreationTime)) rows.Add(modified);
                                }
                    }
                }
                var operations = auditFilter?.AuditOperations;
                // A null or empty operation list keeps every operation. OnlyExternalUser keeps
                // only rows whose user text contains "#ext#". Rows are sorted newest first.
                var result = rows.Where(r => r.CreationTime >= from && r.CreationTime <= to)
                                 .Where(r => operations == null || operations.Count == 0 || operations.Contains(r.Operation))
                                 .Where(r => auditFilter == null || !auditFilter.OnlyExternalUser || r.IsExternalUser)
                                 .OrderByDescending(r => r.CreationTime);
                return Analytics.CollectedData.Limit(result, auditFilter);
            });
        }

        /// <summary>The row of an item's creation (isCreation) or last change, or null when the item has no such date.</summary>
        private static AuditReportView AuditRow(SPListItem item, SPWeb root, SPWeb web, SPList list, string dateField, string userField, bool isCreation)
        {
            // Returns null when the field is absent or does not parse with the current culture.
            // AdjustToUniversal converts a parsed date that carries an offset to UTC.
            if (!item.Values.TryGetValue(dateField, out var value) || !DateTime.TryParse(value, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var when))
                return null;
            // The raw field text is used as both UserName and UserId, and user is null when the
            // field is absent.
            item.Values.TryGetValue(userField, out var user);
            string name = item.Name;
            // The text after the last dot: "report.final.docx" gives "docx" and "notes." gives an
            // empty string. Folders and names without a dot give null.
            string extension = !item.IsFolder && name != null && name.Contains(".") ? name.Substring(name.LastIndexOf('.') + 1) : null;
            // Folder operations for folders, File operations for files in libraries, and ListItem
            // operations for items in other lists. isCreation picks the created or changed form.
            AuditOperation operation = item.IsFolder ? (isCreation ? AuditOperation.FolderCreated : AuditOperation.FolderModified)
                : list.IsLibrary ? (isCreation ? AuditOperation.FileUploaded : AuditOperation.FileModified)
                : (isCreation ? AuditOperation.ListItemCreated : AuditOperation.ListItemUpdated);
            return new AuditReportView
            {
                Id = $"{list.Id}:{item.Id}:{dateField}",
                CreationTime = when,
                Operation = operation,
                RecordType = list.IsLibrary ? AuditReportType.SharePointFileOperation : AuditReportType.SharePointListItemOperation,
                UserName = user,
                UserId = user,
                IsExternalUser = user != null && user.IndexOf("#ext#", StringComparison.OrdinalIgnoreCase) >= 0,
                SPItemType = item.IsFolder ? "Folder" : list.IsLibrary ? "File" : "ListItem",
                ObjectId = item.ServerRelativeUrl ?? $"{list.RootFolderUrl}/{item.Id}_.000",
                Site = root.Url,
                SiteUrl = web.Url,
                SiteCollectionUrl = root.Url,
                SiteTitle = root.Title,
                Template = root.WebTemplate,
                WebId = web.Id.ToString(),
                WebTitle = web.Title,
                ListTitle = list.Title,
                ListUrl = list.RootFolderUrl,
                ListItemTitle = item.Values.TryGetValue("Title", out var title) && !string.IsNullOrEmpty(title) ? title : name,
                SourceFileName = item.IsFolder || !list.IsLibrary ? null : name,
                SourceFileExtension = extension,
                SourceRelativeUrl = item.ServerRelativeUrl,
                Version = item.UIVersion,
                GroupByValue = operation.ToString()
            };
        }

        /// <summary>A file of a library, as the document reports list it (its author resolved to the user the server knows).</summary>
        private static SMItem ReadDocument(SharePointServer server, SPWeb root, SPListItem item)
        {
            item.Values.TryGetValue("Author", out var author);
            // The author is looked up only when the field has text. The SMUser below falls back to
            // the raw author text as its LoginName when the server does not resolve it.
            var user = string.IsNullOrEmpty(author) ? null : server.ResolvePrincipal(author, false);
            // An absolute URL made from the server's base URL and the item's server-relative URL.
            // FolderUrl cuts it at the last '/', so "…/Docs/a/b.docx" gives "…/Docs/a".
            string url = server.BaseUrl + item.ServerRelativeUrl;
            return new SMItem
            {
                SiteId = root.Id,
                SiteUrl = root.Url,
                Title = item.Name,
                Url = url,
                SPSiteObject = SharePointSiteObject.File,
                ItemTitle = item.Values.TryGetValue("Title", out var title) && !string.IsNullOrEmpty(title) ? title : item.Name,
                ItemUrl = url,
                FolderUrl = url.Substring(0, url.LastIndexOf('/')),
                WebTitle = item.List.Web.Title,
                ListTitle = item.List.Title,
                ListUrl = server.BaseUrl + item.List.RootFolderUrl,
                File = new SMFile { Author = string.IsNullOrEmpty(author) ? null : new SMUser { LoginName = user?.LoginName ?? author, Title = user?.Title, Email = user?.Email } },
                LastModifiedDateTime = item.Values.TryGetValue("Modified", out var m) && DateTime.TryParse(m, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var d) ? d : DateTime.MinValue
            };
        }

        private static SPO365List ReadList(SPList list)
        {
            // Non-folder items count as files: ItemCount counts them, FolderCount counts the rest,
            // and Size adds up their content lengths, with an item that has no File or Content
            // counting as 0.
            var files = list.Items.Where(i => !i.IsFolder).ToList();
            // An unparsable or missing Modified value counts as DateTime.MinValue, and a list
            // without files also gives MinValue.
            var modified = files.Select(i => i.Values.TryGetValue("Modified", out var m) && DateTime.TryParse(m, out var d) ? d.ToUniversalTime() : DateTime.MinValue);
            return new SPO365List
            {
                Id = list.Id,
                WebId = list.Web.Id,
                Title = list.Title,
                Url = list.RootFolderUrl,
                IsLibrary = list.IsLibrary,
                ItemCount = files.Count,
                FolderCount = list.Items.Count - files.Count,
                Size = files.Sum(i => (long)(i.File?.Content?.Length ?? 0)),
                UniquePermissionItemsCount = list.Items.Count(i => i.HasUniqueRoleAssignments),
                LastItemModifiedDate = modified.DefaultIfEmpty(DateTime.MinValue).Max(),
                Hidden = list.Hidden,
                EnableVersioning = list.EnableVersioning
            };
        }

        /// <summary>A content type of the web (list null) or of one of its lists; its parent's id is its own id less the last step (two hex digits, or "00" and a guid).</summary>
        private static Cyrenex.SPMigrator.SKModels.Governance.SPContentType ReadContentType(SharePointHost.SPContentType contentType, SPWeb root, SPWeb web, SPList list)
        {
            string id = contentType.Id ?? string.Empty;
            // For "0x0101" the cut is at 4, so the parent is "0x01". For "0x01" the cut is at 2,
            // so there is no parent. For "0x0101" followed by "00" and 32 hex digits, the "00"
            // sits 34 characters from the end, so the parent is "0x0101". A null Id is treated as
            // empty and gets no parent.
            int cut = id.Length > 34 && id.Substring(id.Length - 34, 2) == "00" ? id.Length - 34 : id.Length - 2;
            return new Cyrenex.SPMigrator.SKModels.Governance.SPContentType
            {
                Id = contentType.Id,
                Name = contentType.Name,
                Description = contentType.Description,
                Group = contentType.Group,
                ParentContentTypeId = cut > 2 ? id.Substring(0, cut) : null,
                Hidden = contentType.Hidden,
                FieldsCount = contentType.FieldLinks.Count,
                SiteUrl = root.Url,
                WebTitle = web.Title,
                ListTitle = list?.Title,
                Scope = list == null ? web.Url : list.RootFolderUrl
            };
        }

        /// <summary>
        /// A site collection root is the web at "/" or one matching SiteCollectionPath.
        /// </summary>
        private static bool IsSiteCollectionRoot(SPWeb web) => web.ServerRelativeUrl == "/" || SiteCollectionPath.IsMatch(web.ServerRelativeUrl);

        /// <summary>
        /// The root web of the site collection holding the web at path: the longest site collection root that is a
        /// prefix of it. A path no web is at fails as the server answers it (404).
        /// </summary>
        private static SPWeb SiteCollectionRoot(SharePointServer server, string path)
        {
            // Mirrors the server's 404 as a WebException, so GetSite's retry filter catches it.
            if (server.FindWeb(path) == null)
                throw new WebException($"The remote server returned an error: (404) Not Found. ({server.BaseUrl}{path})", WebExceptionStatus.ProtocolError);
            // "/" matches every path. For "/sites/hr/team", the candidates "/" and "/sites/hr"
            // both match and the longer one wins. "/sites/hrx" does not match "/sites/hr", because
            // the prefix test requires a following '/'. With no "/" web and no matching root,
            // First throws InvalidOperationException.
            return server.Webs.Where(w => IsSiteCollectionRoot(w) && (w.ServerRelativeUrl == "/" || path.Equals(w.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)
                                                                     || path.StartsWith(w.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase)))
                              .OrderByDescending(w => w.ServerRelativeUrl.Length).First();
        }

        private static Resource ToResource(SPWeb root)
        {
            // Url and SiteUrl are both the root web's URL, and ID is its id as a string.
            return new Resource { ID = root.Id.ToString(), Name = root.Title, Url = root.Url, SiteUrl = root.Url, NodeType = SharePointSiteObject.Site };
        }

        /// <summary>
        /// Nothing to release, since every call gets its server from SharePointServer.At.
        /// </summary>
        public void Dispose()
        {
        }
    
        public async Task<List<AuditReportView>> GetAuditReports(List<SMResource> resources, AuditFilter auditFilter, string searchText,
            GovernanceItemsPerPage itemsPerPage, int pageIndex, string column)
        {
            var rows = await SearchAuditReports(resources, auditFilter, searchText, column);
            // The enum's own value is the page size, and a value of 0 or below returns every
            // matching row.
            int pageSize = (int)itemsPerPage;
            if (pageSize <= 0)
                return rows;
            // Page indexes 0 and 1 both give the first page. With a page size of 25, pageIndex 3
            // skips 50 rows and takes the next 25.
            return rows.Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize).ToList();
        }

        public async Task<int> GetAuditReportsSearchCount(List<SMResource> resources, AuditFilter auditFilter, string searchText, string column)
        {
            // Runs the whole search again, reading every site and item anew, so the count matches
            // the pages only when the data has not changed in between.
            return (await SearchAuditReports(resources, auditFilter, searchText, column)).Count;
        }

        private async Task<List<AuditReportView>> SearchAuditReports(List<SMResource> resources, AuditFilter auditFilter, string searchText, string column)
        {
            // The rows come already filtered by period, operation and external user, sorted newest
            // first.
            var rows = await GetAuditReports(resources, auditFilter);
            // A null, empty or whitespace-only search returns every filtered row unchanged.
            if (string.IsNullOrWhiteSpace(searchText))
                return rows;
            string text = searchText.Trim();
            // A grid column's name is its property's name with spaces ("User Name": UserName).
            var property = string.IsNullOrEmpty(column) ? null
                : typeof(AuditReportView).GetProperty(column.Replace(" ", string.Empty),
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            var searched = property != null
                ? new[] { property }
                : typeof(AuditReportView).GetProperties().Where(p => p.PropertyType == typeof(string) || p.PropertyType.IsEnum).ToArray();
            // A row matches when any searched value's text contains the trimmed search text,
            // ignoring case. Null values never match, and enum values are compared by their names.
            return rows.Where(r => searched.Any(p => p.GetValue(r)?.ToString()?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
        }
    }
}
