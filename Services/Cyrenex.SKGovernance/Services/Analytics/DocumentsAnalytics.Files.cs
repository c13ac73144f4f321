/*
 * Builds the file, folder and popular page and document rows by reading the SharePoint server
 * object that SharePointServer.At returns for a URL. Each report runs on a thread-pool task and
 * reads the server's webs, lists and items while holding its SyncRoot lock. A list is found by
 * matching its root folder path (FindList), and a site by the webs at or below its path. Rows get
 * absolute addresses from server.BaseUrl. Folder rows go through CollectedData.Limit, and popular
 * rows are ranked and then cut to limit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>
    /// The file, folder and popular document/page reports: the data collection stores lists, not
    /// their files, so these read the list's files from the SharePoint server at the list's address.
    /// A document's popularity is what the server records of it: its saved versions (actions) and
    /// the distinct people who saved them (actors).
    /// </summary>
    public partial class DocumentsAnalytics
    {
        public Task<List<SPItemProperties>> GetItemPropertiesOfFile(Cyrenex.SPMigrator.Helper.Common.Connection connection, SMList list)
        {
            // A null list gives an empty result at once, without starting a task.
            if (list == null) return Task.FromResult(new List<SPItemProperties>());
            return Task.Run(() =>
            {
                var server = SharePointServer.At(list.Url);
                // The rows are made into a list inside the lock, so the server's items are never
                // enumerated after the lock is released.
                lock (server.SyncRoot)
                {
                    var spList = FindList(server, list.Url);
                    // A list address whose path matches no list's root folder gives an empty
                    // result.
                    if (spList == null) return new List<SPItemProperties>();
                    // Only non-folder items that have a file count. The title falls back to the
                    // item's name when Title is missing or empty, and the size is 0 when the file
                    // has no content.
                    return spList.Items.Where(i => !i.IsFolder && i.File != null).Select(i => new SPItemProperties
                    {
                        SiteId = list.SiteId,
                        SiteUrl = spList.Web.Url,
                        WebTitle = spList.Web.Title,
                        ListTitle = spList.Title,
                        ListUrl = server.BaseUrl + spList.RootFolderUrl,
                        ItemTitle = i.Values.TryGetValue("Title", out var title) && !string.IsNullOrEmpty(title) ? title : i.Name,
                        ItemUrl = server.BaseUrl + i.ServerRelativeUrl,
                        FileSize = i.File.Content?.LongLength ?? 0
                    }).ToList();
                }
            });
        }

        public Task<List<SPFolderProperties>> GetFolderProperties(Cyrenex.SPMigrator.Helper.Common.Connection connection, SMList list, AuditFilter filter)
        {
            if (list == null) return Task.FromResult(new List<SPFolderProperties>());
            return Task.Run(() =>
            {
                var server = SharePointServer.At(list.Url);
                lock (server.SyncRoot)
                {
                    var spList = FindList(server, list.Url);
                    if (spList == null) return new List<SPFolderProperties>();
                    var folders = spList.Items.Where(i => i.IsFolder).Select(folder =>
                    {
                        // The "/" after the folder's path keeps a folder such as /lib/AB out of
                        // /lib/A. Items at every depth count, so /lib/A/f.txt plus /lib/A/B/g.txt
                        // give 2 files and 1 folder.
                        var below = spList.Items.Where(i => i.ServerRelativeUrl != null
                                                            && i.ServerRelativeUrl.StartsWith(folder.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase)).ToList();
                        return new SPFolderProperties
                        {
                            Name = folder.Name,
                            FolderUrl = server.BaseUrl + folder.ServerRelativeUrl,
                            SiteUrl = spList.Web.Url,
                            ListTitle = spList.Title,
                            ListUrl = server.BaseUrl + spList.RootFolderUrl,
                            TotalFileCount = below.Count(i => !i.IsFolder),
                            TotalFolderCount = below.Count(i => i.IsFolder),
                            TotalSize = below.Where(i => !i.IsFolder).Sum(i => i.File?.Content?.LongLength ?? 0)
                        };
                    }).OrderByDescending(f => f.TotalFileCount);
                    // Limit applies the filter's view filters and Limit and ends in ToList, so the
                    // rows are built while the lock is still held.
                    return CollectedData.Limit(folders, filter);
                }
            });
        }

        public Task<List<DocumentAnalytics>> GetPopularPages(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, int limit, bool forceRefresh)
        {
            // Pages are the library files ending in .aspx.
            return GetPopular(resources, limit, true);
        }

        public Task<List<DocumentAnalytics>> GetPopularDocuments(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, int limit, bool forceRefresh)
        {
            // Documents are every other library file.
            return GetPopular(resources, limit, false);
        }

        private static Task<List<DocumentAnalytics>> GetPopular(List<SMResource> resources, int limit, bool pages)
        {
            return Task.Run(() =>
            {
                var rows = new List<DocumentAnalytics>();
                // Each distinct site address is read once, with case ignored. SiteCollectionUrl is
                // used first, then SiteUrl, then Url, and resources with none of these are
                // skipped.
                foreach (var url in (resources ?? new List<SMResource>()).Select(r => r.SiteCollectionUrl ?? r.SiteUrl ?? r.Url).Where(u => !string.IsNullOrEmpty(u)).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    var server = SharePointServer.At(url);
                    // An empty path, for a root address, takes every web of the server. Otherwise
                    // only the web at the path and those below it are taken.
                    string path = SharePointServer.PathOf(url).TrimEnd('/');
                    lock (server.SyncRoot)
                    {
                        var files = server.Webs.Where(w => path.Length == 0 || w.ServerRelativeUrl.Equals(path, StringComparison.OrdinalIgnoreCase)
                                                                           || w.ServerRelativeUrl.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase))
                            .SelectMany(w => w.Lists.Where(l => l.IsLibrary))
                            .SelectMany(l => l.Items.Where(i => !i.IsFolder && i.File != null
                                                                && i.Name.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) == pages));
                        // AddRange enumerates the query inside the lock.
                        rows.AddRange(files.Select(i => new DocumentAnalytics
                        {
                            UniqueId = i.List.Id + ":" + i.Id,
                            Name = i.Name,
                            ItemUrl = server.BaseUrl + i.ServerRelativeUrl,
                            Web = new DocumentWeb { SiteUrl = i.List.Web.Url, Title = i.List.Web.Title, WebTitle = i.List.Web.Title },
                            Size = i.File.Content?.LongLength ?? 0,
                            ActionCount = Math.Max(i.Versions.Count, 1),
                            ActorCount = Math.Max(i.Versions.Select(v => v.Values != null && v.Values.TryGetValue("Editor", out var e) ? e : null)
                                .Concat(new[] { i.Values.TryGetValue("Editor", out var editor) ? editor : null, i.Values.TryGetValue("Author", out var author) ? author : null })
                                .Where(a => !string.IsNullOrEmpty(a)).Distinct(StringComparer.OrdinalIgnoreCase).Count(), 1),
                            CreatedDateTime = DateOf(i.Values, "Created"),
                            LastModifiedDateTime = DateOf(i.Values, "Modified")
                        }));
                    }
                }
                // Files with equal actions are ordered by actors, and a limit of 0 or less keeps
                // every row. For example, versions saved by a, b and a, with Author c, give 3
                // actions and 3 actors; a file with no versions counts as 1 action.
                var popular = rows.OrderByDescending(r => r.ActionCount).ThenByDescending(r => r.ActorCount);
                return (limit > 0 ? popular.Take(limit) : popular).ToList();
            });
        }

        private static SPList FindList(SharePointServer server, string listUrl)
        {
            // The trailing "/" is trimmed so that /site/Docs/ matches a root folder of /site/Docs.
            // The first matching list across all webs wins, and null is returned when none
            // matches.
            string path = SharePointServer.PathOf(listUrl).TrimEnd('/');
            return server.Webs.SelectMany(w => w.Lists).FirstOrDefault(l => l.RootFolderUrl.Equals(path, StringComparison.OrdinalIgnoreCase));
        }

        private static DateTime DateOf(Dictionary<string, string> values, string name)
        {
            // The text is parsed with the invariant culture, taken as UTC when it names no zone,
            // and returned in UTC. A missing or unparsable value gives DateTime.MinValue.
            return values.TryGetValue(name, out var text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date)
                ? date : DateTime.MinValue;
        }
    }
}
