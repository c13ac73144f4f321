/*
 * Builds the list and library reports from the stored site collection data. Each public method
 * gathers the lists of every distinct site collection named in the resources through
 * CollectedLists, then filters and orders them and hands the ordered sequence to
 * CollectedData.Limit with the caller's filter. The date-based reports compare each list's last
 * item change with the period that AuditPeriod.Of derives from the filter and the current UTC
 * time. The class keeps only the store reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>Computes the list and library reports from the local governance store.</summary>
    public class ListAnalytics : IListAnalytics
    {
        private readonly ISqliteManager _store;

        public ListAnalytics(ISqliteManager store)
        {
            _store = store;
        }

        public async Task<List<SPListProperties>> GetListProperties(List<SMResource> resources, AuditFilter filter)
        {
            // Most items first. LINQ's ordering is stable, so lists with equal item counts keep
            // the order CollectedLists produced them in.
            return Limit((await CollectedLists(resources)).OrderByDescending(l => l.ItemCount), filter);
        }

        public async Task<List<SPListProperties>> GetEmptyListProperties(List<SMResource> resources, AuditFilter filter)
        {
            // Only a list with ItemCount exactly 0 counts as empty. Sorting by web title, then
            // list title, keeps each web's empty lists together.
            return Limit((await CollectedLists(resources)).Where(l => l.ItemCount == 0).OrderBy(l => l.WebTitle).ThenBy(l => l.ListTitle), filter);
        }

        public async Task<List<SPListProperties>> GetHiddenListProperties(List<SMResource> resources, AuditFilter filter)
        {
            return Limit((await CollectedLists(resources)).Where(l => l.Hidden).OrderBy(l => l.WebTitle).ThenBy(l => l.ListTitle), filter);
        }

        public async Task<List<SPListProperties>> GetModifiedLists(List<SMResource> resources, AuditFilter filter)
        {
            var (from, to) = AuditPeriod.Of(filter, DateTime.UtcNow);
            // Both bounds are inclusive, so a list last changed exactly at `from` or at `to`
            // counts as modified.
            var modified = (await CollectedLists(resources)).Where(l => l.LastItemModifiedDate >= from && l.LastItemModifiedDate <= to);
            // Only the first order entry is read, and only its direction. Ascending gives the
            // oldest change first. Any other direction, no orders or a null filter gives the
            // newest first. The sort key is LastItemModifiedDate in every case.
            var order = filter?.Orders?.FirstOrDefault();
            var ordered = order?.SortOrder == SortOrder.Ascending ? modified.OrderBy(l => l.LastItemModifiedDate) : modified.OrderByDescending(l => l.LastItemModifiedDate);
            return Limit(ordered, filter);
        }

        public async Task<List<SPListProperties>> GetListsWithNoActivities(List<SMResource> resources, AuditFilter filter)
        {
            // Only the start of the period is used. A list is inactive when it was last changed
            // before `from`, so a list changed after `to` is not listed. The oldest change comes
            // first.
            var (from, _) = AuditPeriod.Of(filter, DateTime.UtcNow);
            return Limit((await CollectedLists(resources)).Where(l => l.LastItemModifiedDate < from).OrderBy(l => l.LastItemModifiedDate), filter);
        }

        public async Task<TotalActivityCount<SPListProperties>> GetListLibrariesByUniqueItems(Connection connection, List<SMResource> resources, AuditFilter filter)
        {
            // TotalCount counts the unique items of every such list, not only of the rows the limit keeps.
            var lists = (await CollectedLists(resources)).Where(l => l.TotalUniqueItems > 0).ToList();
            return new TotalActivityCount<SPListProperties>
            {
                TotalCount = lists.Sum(l => l.TotalUniqueItems),
                ActivityCounts = Limit(lists.OrderByDescending(l => l.TotalUniqueItems), filter)
                    .Select(l => new PropertyCount<SPListProperties> { Property = l, Count = l.TotalUniqueItems }).ToList()
            };
        }

        private static List<SPListProperties> Limit(IEnumerable<SPListProperties> lists, AuditFilter filter)
        {
            return CollectedData.Limit(lists, filter);
        }

        /// <summary>The lists and libraries stored for each distinct site collection the resources belong to, with their web's title.</summary>
        private async Task<List<SPListProperties>> CollectedLists(List<SMResource> resources)
        {
            var lists = new List<SPListProperties>();
            // A null resource list yields no lists. Distinct reads a site collection only once
            // even when several resources belong to it.
            foreach (var siteId in (resources ?? new List<SMResource>()).Select(r => r.SiteId).Distinct())
            {
                SiteCollectionData data = await _store.GetSiteCollectionDataAsync(siteId);
                // A site collection with nothing stored is skipped instead of failing the whole
                // report.
                if (data == null)
                    continue;
                lists.AddRange(CollectedData.ToLists(data));
            }
            return lists;
        }

        public void Dispose()
        {
        }
    }
}
