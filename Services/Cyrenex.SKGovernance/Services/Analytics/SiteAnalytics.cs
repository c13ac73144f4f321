using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>Computes the site collection reports from the local governance store.</summary>
    public class SiteAnalytics : ISiteAnalytics
    {
        private readonly ISqliteManager _store;

        public SiteAnalytics(ISqliteManager store)
        {
            _store = store;
        }

        public async Task<List<SPSiteProperties>> GetSiteStatistics(List<SMResource> resources, AuditFilter filter)
        {
            var sites = (await CollectedData.Of(_store, resources)).Select(ToSiteProperties);
            return CollectedData.Limit(sites.OrderByDescending(s => s.StorageUsage).ThenBy(s => s.Title), filter);
        }

        public async Task<List<SPSiteProperties>> GetActiveAndInActiveSites(List<SMResource> resources, AuditFilter filter)
        {
            var (from, to) = AuditPeriod.Of(filter, DateTime.UtcNow);
            var sites = (await CollectedData.Of(_store, resources)).Select(ToSiteProperties).ToList();
            foreach (var site in sites)
                site.IsActive = site.LastContentModifiedDate >= from && site.LastContentModifiedDate <= to;
            return CollectedData.Limit(sites.OrderByDescending(s => s.IsActive).ThenBy(s => s.Title), filter);
        }

        private static SPSiteProperties ToSiteProperties(SiteCollectionData data)
        {
            return new SPSiteProperties
            {
                SiteId = data.Site.SiteId,
                Title = data.Site.Title,
                Url = data.Site.Url,
                SPSiteObject = data.Site.SPSiteObject,
                StorageUsed = data.Site.StorageUsed,
                StorageUsage = data.Site.StorageUsed,
                WebsCount = data.Site.WebsCount,
                TotalWebsCount = data.Webs.Count,
                LastSyncDate = data.Site.LastSyncDate,
                ListsCount = data.Webs.Sum(w => w.ListsCount),
                LibraryCount = data.Webs.Sum(w => w.LibraryCount),
                ItemsCount = data.Webs.Sum(w => w.ItemsCount),
                LastContentModifiedDate = data.Lists.Select(l => l.LastItemModifiedDate).DefaultIfEmpty(DateTime.MinValue).Max()
            };
        }

        public void Dispose()
        {
        }
    }
}
