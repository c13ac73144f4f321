using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>Computes the document reports from the local governance store (document activities from the sites' audit rows).</summary>
    public partial class DocumentsAnalytics : IDocumentsAnalytics
    {
        private readonly IListAnalytics _lists;
        private readonly ISqliteManager _store;
        private readonly SPHelper.ISPDataProvider _spDataProvider;

        /// <summary>The document activities read the sites' audit rows through the data provider.</summary>
        public DocumentsAnalytics(IListAnalytics lists, ISqliteManager store, SPHelper.ISPDataProvider spDataProvider)
        {
            _lists = lists;
            _store = store;
            _spDataProvider = spDataProvider;
        }

        public async Task<List<SPListProperties>> GetTopLibrariesWithHighestDocuments(List<SMResource> resources, AuditFilter filter)
        {
            // Every list and library as the list reports read them, unlimited; the filter's Limit applies to the libraries.
            var all = await _lists.GetListProperties(resources, null);
            return CollectedData.Limit(all.Where(l => l.BaseType == BaseType.DocumentLibrary && l.TotalFileCount > 0)
                                          .OrderByDescending(l => l.TotalFileCount).ThenBy(l => l.ListTitle), filter);
        }

        /// <summary>
        /// The chosen sites none of whose libraries changed within the period (the store keeps no
        /// audit log: a change to a library's items stands for document activity), the longest
        /// unchanged first.
        /// </summary>
        /// <summary>
        /// Document activities by the department of the users who did them. Neither the users'
        /// departments nor the audit log are collected, so the stored data yields no slices and the
        /// chart reports no data.
        /// </summary>
        public Task<List<ActivityData>> GetDocumentActivitiesByDepartment(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, AuditFilter filter)
        {
            return Task.FromResult(new List<ActivityData> { new ActivityData { Name = "Departments" } });
        }

        /// <summary>The users with the most document activities in the period (the audit rows of the sites' library files); TotalCount sums them.</summary>
        public Task<TotalActivityCount<SMUser>> GetTopUsersWithHighestActivities(List<SMResource> resources, AuditFilter filter)
        {
            return TopUsers(resources, filter, false);
        }

        /// <summary>The external users with the most document activities in the period; TotalCount sums them.</summary>
        public Task<TotalActivityCount<SMUser>> GetTopExternalUsersWithHighestActivities(List<SMResource> resources, AuditFilter filter)
        {
            return TopUsers(resources, filter, true);
        }

        private async Task<TotalActivityCount<SMUser>> TopUsers(List<SMResource> resources, AuditFilter filter, bool onlyExternal)
        {
            var period = new AuditFilter { DateFilter = filter?.DateFilter ?? DateFilter.None, FromDateTime = filter?.FromDateTime, ToDateTime = filter?.ToDateTime, OnlyExternalUser = onlyExternal };
            var users = (await _spDataProvider.GetAuditReports(resources, period))
                .Where(r => r.RecordType == AuditReportType.SharePointFileOperation && !string.IsNullOrEmpty(r.UserName))
                .GroupBy(r => r.UserName, StringComparer.OrdinalIgnoreCase).ToList();
            var known = (await CollectedData.Of(_store, resources)).SelectMany(d => d.Users).ToList();
            return new TotalActivityCount<SMUser>
            {
                TotalCount = users.Sum(u => u.Count()),
                ActivityCounts = CollectedData.Limit(users.OrderByDescending(u => u.Count()).ThenBy(u => u.Key).Select(u => new PropertyCount<SMUser>
                {
                    Property = known.FirstOrDefault(k => string.Equals(k.LoginName, u.Key, StringComparison.OrdinalIgnoreCase))
                               ?? new SMUser { LoginName = u.Key, Name = u.Key, Title = u.Key, IsExternal = onlyExternal },
                    Count = u.Count()
                }), filter)
            };
        }

        /// <summary>The collected documents not changed within the period, the longest unchanged first.</summary>
        public async Task<List<SMItem>> GetInActiveDocuments(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, AuditFilter filter)
        {
            var (from, to) = AuditPeriod.Of(filter, DateTime.UtcNow);
            var documents = (await CollectedData.Of(_store, resources)).SelectMany(d => d.Documents)
                .Where(d => d.LastModifiedDateTime < from || d.LastModifiedDateTime > to);
            return CollectedData.Limit(documents.OrderBy(d => d.LastModifiedDateTime).ThenBy(d => d.ItemUrl), filter);
        }

        /// <summary>Each collected document (its file and author), by site and address; limit 0 keeps all.</summary>
        public async Task<List<SMItem>> GetDocumentProperties(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, int limit)
        {
            var documents = (await CollectedData.Of(_store, resources)).SelectMany(d => d.Documents).OrderBy(d => d.SiteUrl).ThenBy(d => d.ItemUrl);
            return (limit > 0 ? documents.Take(limit) : documents).ToList();
        }

        /// <summary>The items that have permissions of their own (a role assignment collected on an item), once each; limit 0 keeps all.</summary>
        public async Task<List<SMItem>> GetUniquePermissionDocuments(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, int limit)
        {
            return await ItemsWithAssignments(resources, limit, (data, assignment) => true);
        }

        /// <summary>The items shared with an external user (a role assignment given to a collected external account); limit 0 keeps all.</summary>
        public async Task<List<SMItem>> GetExternallySharedDocuments(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, int limit)
        {
            return await ItemsWithAssignments(resources, limit, (data, assignment) =>
                data.Users.Any(u => (u.IsExternal || u.IsShareByEmailGuestUser)
                    && (string.Equals(u.LoginName, assignment.Member?.LoginName ?? assignment.PrincipalName, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(u.Name, assignment.PrincipalName, StringComparison.OrdinalIgnoreCase))));
        }

        private async Task<List<SMItem>> ItemsWithAssignments(List<SMResource> resources, int limit, Func<Models.SiteCollectionData, SKMRoleAssignment, bool> match)
        {
            var items = new List<SMItem>();
            foreach (var data in await CollectedData.Of(_store, resources))
                items.AddRange(data.RoleAssignments
                    .Where(r => !string.IsNullOrEmpty(r.ItemUrl ?? r.ObjectUrl) && UserAnalytics.WebAt(data, r.ObjectUrl) == null && match(data, r))
                    .GroupBy(r => r.ItemUrl ?? r.ObjectUrl, StringComparer.OrdinalIgnoreCase)
                    .Select(g => (Url: g.Key, r: g.First()))
                    .Select(x => new SMItem
                    {
                        SiteId = data.Site.SiteId,
                        SiteUrl = data.Site.Url,
                        Title = x.r.ItemTitle ?? System.IO.Path.GetFileName(x.Url),
                        Url = x.Url,
                        SPSiteObject = SharePointSiteObject.ListItem,
                        ItemTitle = x.r.ItemTitle ?? System.IO.Path.GetFileName(x.Url),
                        ItemUrl = x.Url,
                        FolderUrl = x.Url.Contains("/") ? x.Url.Substring(0, x.Url.LastIndexOf('/')) : string.Empty,
                        WebTitle = x.r.WebTitle,
                        ListTitle = x.r.ListTitle,
                        ListUrl = x.r.ListUrl
                    }));
            var ordered = items.OrderBy(i => i.SiteUrl).ThenBy(i => i.ItemUrl);
            return (limit > 0 ? ordered.Take(limit) : ordered).ToList();
        }

        public async Task<List<SMResource>> GetTopSitesWithoutDocumentActivities(List<SMResource> resources, AuditFilter filter)
        {
            var (from, to) = AuditPeriod.Of(filter, DateTime.UtcNow);
            var libraries = (await _lists.GetListProperties(resources, null)).Where(l => l.BaseType == BaseType.DocumentLibrary).ToList();
            var sites = new List<SPO365TenantSite>();
            foreach (var resource in (resources ?? new List<SMResource>()).GroupBy(r => r.SiteId).Select(g => g.First()))
            {
                var own = libraries.Where(l => l.SiteId == resource.SiteId).ToList();
                if (own.Any(l => l.LastItemModifiedDate >= from && l.LastItemModifiedDate <= to))
                    continue;
                sites.Add(new SPO365TenantSite
                {
                    SiteId = resource.SiteId,
                    Title = resource.Title,
                    Url = resource.Url,
                    SiteUrl = string.IsNullOrEmpty(resource.SiteUrl) ? resource.Url : resource.SiteUrl,
                    SPSiteObject = resource.SPSiteObject,
                    LibraryCount = own.Count,
                    FilesCount = own.Sum(l => l.TotalFileCount),
                    LastContentModifiedDate = own.Select(l => l.LastItemModifiedDate).DefaultIfEmpty(DateTime.MinValue).Max()
                });
            }
            return CollectedData.Limit(sites.OrderBy(s => s.LastContentModifiedDate).ThenBy(s => s.Title), filter).Cast<SMResource>().ToList();
        }

        /// <summary>
        /// Libraries whose documents changed within the period, ranked by their documents (the store
        /// keeps no audit log, so each document of a changed library counts once); TotalCount sums
        /// every such library.
        /// </summary>
        public async Task<TotalActivityCount<SPListProperties>> GetTopLibrarieswithHihestDocumentActivities(List<SMResource> resources, AuditFilter filter)
        {
            var (from, to) = AuditPeriod.Of(filter, DateTime.UtcNow);
            var changed = (await _lists.GetListProperties(resources, null))
                .Where(l => l.BaseType == BaseType.DocumentLibrary && l.TotalFileCount > 0 && l.LastItemModifiedDate >= from && l.LastItemModifiedDate <= to)
                .ToList();
            return new TotalActivityCount<SPListProperties>
            {
                TotalCount = changed.Sum(l => l.TotalFileCount),
                ActivityCounts = CollectedData.Limit(changed.OrderByDescending(l => l.TotalFileCount).ThenBy(l => l.ListTitle), filter)
                    .Select(l => new PropertyCount<SPListProperties> { Property = l, Count = l.TotalFileCount }).ToList()
            };
        }

        public void Dispose()
        {
        }
    }
}
