using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>What the store holds for the site collections a report's resources belong to.</summary>
    internal static class CollectedData
    {
        /// <summary>The data of each distinct site collection of the resources that a job has collected (others are skipped).</summary>
        public static async Task<List<SiteCollectionData>> Of(ISqliteManager store, List<SMResource> resources)
        {
            var result = new List<SiteCollectionData>();
            foreach (var siteId in (resources ?? new List<SMResource>()).Select(r => r.SiteId).Distinct())
            {
                var data = await store.GetSiteCollectionDataAsync(siteId);
                if (data != null)
                    result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// The site as the site grids show it, its totals worked out from the collected webs, lists
        /// and users: last activity is the latest change to an item of its lists.
        /// </summary>
        public static T ToSite<T>(SiteCollectionData data) where T : SPO365TenantSite, new()
        {
            var site = data.Site;
            var lastChange = data.Lists.Select(l => l.LastItemModifiedDate).DefaultIfEmpty(System.DateTime.MinValue).Max();
            var rootDepth = Depth(site.Url);
            return new T
            {
                SiteId = site.SiteId,
                Title = site.Title,
                Url = site.Url,
                SiteUrl = string.IsNullOrEmpty(site.SiteUrl) ? site.Url : site.SiteUrl,
                SPSiteObject = site.SPSiteObject,
                WebTitle = string.IsNullOrEmpty(site.WebTitle) ? site.Title : site.WebTitle,
                Description = site.Description,
                Template = site.Template,
                Language = site.Language,
                Owner = site.Owner,
                SecondaryContact = site.SecondaryContact,
                CreatedBy = site.CreatedBy,
                TimeCreated = site.TimeCreated,
                StorageUsed = site.StorageUsed,
                StorageUsage = site.StorageUsed,
                Storage = site.Storage,
                StorageMaximumLevel = site.StorageMaximumLevel,
                StorageWarningLevel = site.StorageWarningLevel,
                StoragePercentageUsed = site.StorageMaximumLevel > 0 ? System.Math.Round(site.StorageUsed * 100.0 / (site.StorageMaximumLevel * 1024L * 1024L), 2) : site.StoragePercentageUsed,
                SharingCapability = site.SharingCapability,
                ExternalSharing = site.ExternalSharing,
                HasUniqueRoleAssignments = site.HasUniqueRoleAssignments,
                IsGroupConnected = site.IsGroupConnected,
                WebsCount = site.WebsCount,
                LastSyncDate = site.LastSyncDate,
                ListsCount = System.Math.Max(data.Webs.Sum(w => w.ListsCount), data.Lists.Count(l => !l.IsLibrary)),
                LibraryCount = System.Math.Max(data.Webs.Sum(w => w.LibraryCount), data.Lists.Count(l => l.IsLibrary)),
                ItemsCount = System.Math.Max(data.Webs.Sum(w => w.ItemsCount), data.Lists.Sum(l => l.ItemCount)),
                FilesCount = data.Lists.Where(l => l.IsLibrary).Sum(l => l.ItemCount),
                DepthCount = data.Webs.Select(w => Depth(w.Url) - rootDepth).Where(d => d > 0).DefaultIfEmpty(0).Max(),
                ExternalUsers = data.Users.Count(u => u.IsExternal || u.IsShareByEmailGuestUser),
                OrphanUsers = data.Users.Count(u => u.IsOrphan),
                FileViewedOrEdited = site.FileViewedOrEdited,
                PageViews = site.PageViews,
                PagesVisited = site.PagesVisited,
                LastContentModifiedDate = lastChange,
                LastActivityOn = site.LastActivityOn > lastChange ? site.LastActivityOn : lastChange
            };
        }

        /// <summary>
        /// The site's webs as the web grids show them (SPO365Web rows), their totals worked out from
        /// the collected lists; the depth counts the levels below the root web.
        /// </summary>
        public static List<SPO365Web> ToWebs(SiteCollectionData data)
        {
            var rootDepth = Depth(data.Site.Url);
            var webs = data.Webs.Select(w =>
            {
                var lists = data.Lists.Where(l => l.WebId == w.Id).ToList();
                w.SiteId = data.Site.SiteId;
                w.SiteUrl = data.Site.Url;
                w.SiteCollectionUrl = data.Site.Url;
                w.WebTitle = w.Title;
                w.SPSiteObject = SPMigrator.SKModels.SharePointSiteObject.Web;
                w.DepthCount = System.Math.Max(0, Depth(w.Url) - rootDepth);
                w.ListsCount = System.Math.Max(w.ListsCount, lists.Count(l => !l.IsLibrary));
                w.LibraryCount = System.Math.Max(w.LibraryCount, lists.Count(l => l.IsLibrary));
                w.ItemsCount = System.Math.Max(w.ItemsCount, lists.Sum(l => l.ItemCount));
                w.TotalFileCount = lists.Where(l => l.IsLibrary).Sum(l => l.ItemCount);
                w.TotalSize = lists.Where(l => l.IsLibrary).Sum(l => l.Size);
                w.HasUniqueRoleAssignments = w.HasUniqueRoleAssignments || data.RoleAssignments.Any(r => string.Equals((r.ObjectUrl ?? string.Empty).TrimEnd('/'), (w.Url ?? string.Empty).TrimEnd('/'), System.StringComparison.OrdinalIgnoreCase) && r.HasUniqueRoleAssignments);
                return w;
            }).ToList();
            foreach (var web in webs)
                web.IndirectWebsCount = webs.Count(w => w.DepthCount > web.DepthCount + 1 && IsBelow(w.Url, web.Url));
            return webs;
        }

        /// <summary>The site's lists and libraries as the list grids show them (SPListProperties rows), with their web's title and address.</summary>
        public static List<SPO365List> ToLists(SiteCollectionData data)
        {
            var webs = data.Webs.ToDictionary(w => w.Id);
            return data.Lists.Select(l =>
            {
                webs.TryGetValue(l.WebId, out var web);
                l.ListId = l.Id;
                l.SiteId = data.Site.SiteId;
                l.SiteUrl = data.Site.Url;
                l.ListTitle = l.Title;
                l.ListUrl = l.Url;
                l.WebTitle = web?.Title;
                l.WebUrl = web?.Url;
                l.BaseType = l.IsLibrary ? BaseType.DocumentLibrary : BaseType.GenericList;
                l.BaseTemplate = l.IsLibrary ? ListTemplateType.DocumentLibrary : ListTemplateType.GenericList;
                l.TotalFileCount = l.IsLibrary ? l.ItemCount : 0;
                l.TotalFolderCount = l.FolderCount;
                l.TotalSize = l.Size;
                l.TotalUniqueItems = l.UniquePermissionItemsCount;
                l.HasUniqueScopes = l.UniquePermissionItemsCount > 0;
                return l;
            }).ToList();
        }

        private static bool IsBelow(string url, string parentUrl)
        {
            return !string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(parentUrl)
                && url.StartsWith(parentUrl.TrimEnd('/') + "/", System.StringComparison.OrdinalIgnoreCase);
        }

        private static int Depth(string url)
        {
            return System.Uri.TryCreate(url ?? string.Empty, System.UriKind.Absolute, out var uri)
                ? uri.AbsolutePath.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries).Length
                : 0;
        }

        /// <summary>
        /// The rows the filter's view filters keep (the grid's column filters, GraphManager.Filter,
        /// as a chart's keep its rows), cut to its Limit (0 or no filter for all): every report that
        /// takes an AuditFilter returns its rows through here.
        /// </summary>
        public static List<T> Limit<T>(IEnumerable<T> rows, AuditFilter filter)
        {
            var kept = Graphs.GraphManager.Filter(rows, filter?.ViewFilters);
            return (filter?.Limit > 0 ? kept.Take(filter.Limit) : kept).ToList();
        }
    }
}
