/*
 * Builds the permission reports from the role assignments, webs and lists stored for each site
 * collection, read through CollectedData.Of. Level usage counts the grants of each role
 * definition. The site and list usage rows combine the lists' unique-permission item counts with
 * the assignments matched to the object's address by Assignments. The security activity report
 * returns an empty result, because no audit data is stored. The class holds only the store
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>Computes the permission reports from the local governance store.</summary>
    public class SecurityAnalytics : ISecurityAnalytics
    {
        /// <summary>
        /// The level name is compared without regard to case. GetPermissionLevelUsage leaves it out
        /// unless includeLimitedAccess is true.
        /// </summary>
        public const string LimitedAccess = "Limited Access";

        private readonly ISqliteManager _store;

        public SecurityAnalytics(ISqliteManager store)
        {
            _store = store;
        }

        public async Task<List<ActivityData>> GetPermissionLevelUsage(Connection connection, List<SMResource> resources, bool distinctPrincipals, bool includeLimitedAccess)
        {
            // Each role assignment yields one pair for every level it grants. The principal key is
            // prefixed with the site ID, so the same name in two site collections counts as two
            // principals.
            var given = (await CollectedData.Of(_store, resources))
                .SelectMany(d => d.RoleAssignments.SelectMany(r => r.RoleDefinitions.Select(level => (Level: level, Principal: d.Site.SiteId + "|" + r.PrincipalName))))
                .Where(g => includeLimitedAccess || !g.Level.Equals(LimitedAccess, StringComparison.OrdinalIgnoreCase));
            // Levels are grouped without regard to case. For example, if two assignments in one
            // site give "Read" to alice on different objects and one gives "Read" to bob, then
            // distinctPrincipals false counts Read as 3 and true counts it as 2.
            var levels = given.GroupBy(g => g.Level, StringComparer.OrdinalIgnoreCase)
                              .Select(g => new ActivityCount
                              {
                                  Name = g.Key,
                                  Count = distinctPrincipals ? g.Select(x => x.Principal).Distinct(StringComparer.OrdinalIgnoreCase).Count() : g.Count()
                              })
                              .OrderByDescending(a => a.Count).ThenBy(a => a.Name).ToList();
            // The result is always a single series. With no stored data its Activities list is
            // empty rather than the series being absent.
            return new List<ActivityData> { new ActivityData { Name = "Permission levels", Activities = levels } };
        }

        public async Task<List<ResourcePermissionUsage>> GetSitePermissionUsages(Connection connection, List<SMResource> resources, AuditFilter filter)
        {
            var rows = new List<ResourcePermissionUsage>();
            // Each stored web gives one row. Direct and group counts cover only the assignments at
            // the web's own address. Webs whose lists hold no unique-permission items are dropped
            // by the final Where.
            foreach (var data in await CollectedData.Of(_store, resources))
                rows.AddRange(data.Webs.Select(w => new ResourcePermissionUsage
                {
                    SiteTitle = data.Site.Title,
                    SiteUrl = data.Site.Url,
                    WebTitle = w.Title,
                    WebUrl = w.Url,
                    UniquePermissionsCount = data.Lists.Where(l => l.WebId == w.Id).Sum(l => l.UniquePermissionItemsCount),
                    Resource = new SPWebProperties { SiteId = data.Site.SiteId, Title = w.Title, Url = w.Url, SiteUrl = data.Site.Url, WebTitle = w.Title, SPSiteObject = SPMigrator.SKModels.SharePointSiteObject.Web },
                    DirectPermission = Assignments(data, w.Url).Count(a => !a.IsGroup),
                    PermissionThroughGroups = Assignments(data, w.Url).Count(a => a.IsGroup),
                    UniquePermissionLibraries = data.Lists.Count(l => l.WebId == w.Id && l.IsLibrary && l.UniquePermissionItemsCount > 0),
                    UniquePermissionLists = data.Lists.Count(l => l.WebId == w.Id && !l.IsLibrary && l.UniquePermissionItemsCount > 0)
                }).Where(r => r.UniquePermissionsCount > 0));
            // Most unique permissions first, with ties ordered by web address.
            return CollectedData.Limit(rows.OrderByDescending(r => r.UniquePermissionsCount).ThenBy(r => r.WebUrl), filter);
        }

        public async Task<List<ResourcePermissionUsage>> GetListPermissionUsages(Connection connection, List<SMResource> resources)
        {
            var rows = new List<ResourcePermissionUsage>();
            foreach (var data in await CollectedData.Of(_store, resources))
            {
                // Web IDs must be unique within one site collection's data, or ToDictionary
                // throws.
                var webs = data.Webs.ToDictionary(w => w.Id);
                rows.AddRange(data.Lists.Where(l => l.UniquePermissionItemsCount > 0).Select(l =>
                {
                    // A list whose web is not stored gets a null web, so its web title and address
                    // stay null.
                    webs.TryGetValue(l.WebId, out var web);
                    return new ResourcePermissionUsage
                    {
                        SiteTitle = data.Site.Title,
                        SiteUrl = data.Site.Url,
                        WebTitle = web?.Title,
                        WebUrl = web?.Url,
                        ListTitle = l.Title,
                        ListUrl = l.Url,
                        UniquePermissionsCount = l.UniquePermissionItemsCount,
                        Resource = new SPListProperties
                        {
                            SiteId = data.Site.SiteId, Title = l.Title, Url = l.Url, SiteUrl = data.Site.Url, ListId = l.Id, ListTitle = l.Title, ListUrl = l.Url,
                            WebTitle = web?.Title, WebUrl = web?.Url, Description = l.Description, LastModified = l.LastModified, TotalSize = l.Size,
                            BaseType = l.IsLibrary ? SPMigrator.SKModels.BaseType.DocumentLibrary : SPMigrator.SKModels.BaseType.GenericList,
                            BaseTemplate = l.IsLibrary ? ListTemplateType.DocumentLibrary : ListTemplateType.GenericList
                        },
                        DirectPermission = Assignments(data, l.Url).Count(a => !a.IsGroup),
                        PermissionThroughGroups = Assignments(data, l.Url).Count(a => a.IsGroup)
                    };
                }));
            }
            // Unlike the site report, no filter or limit applies here, so every list with
            // unique-permission items is returned.
            return rows.OrderByDescending(r => r.UniquePermissionsCount).ThenBy(r => r.ListUrl).ToList();
        }

        /// <summary>
        /// The sites or lists with the most security activities (permission changes, group changes)
        /// in the period. Those are recorded only in the tenant's audit log, which the data
        /// collection does not gather: the stored data yields no rows and a total of 0.
        /// </summary>
        public Task<TotalActivityCount<SMResource>> GetTopSPObjectsWithHighestActivities(List<SMResource> resources, AuditFilter filter)
        {
            return Task.FromResult(new TotalActivityCount<SMResource>());
        }

        /// <summary>The role assignments collected on the object at this address.</summary>
        private static IEnumerable<SKMRoleAssignment> Assignments(Models.SiteCollectionData data, string objectUrl)
        {
            // Trailing slashes are trimmed and case is ignored on both sides, so "…/sites/a/"
            // matches "…/sites/A". A null on either side is treated as empty.
            return data.RoleAssignments.Where(r => string.Equals((r.ObjectUrl ?? string.Empty).TrimEnd('/'), (objectUrl ?? string.Empty).TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Does nothing. The store passed in is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
