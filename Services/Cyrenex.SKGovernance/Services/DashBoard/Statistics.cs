using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.DashBoard
{
    /// <summary>Computes the dashboard's totals from the local governance store.</summary>
    public class Statistics : IStatistics
    {
        private readonly ISqliteManager _store;
        private readonly SPHelper.ISPDataProvider _spDataProvider;

        public Statistics(ISqliteManager store)
        {
            _store = store;
        }

        /// <summary>With the data provider, the activity count reads the sites' audit rows.</summary>
        public Statistics(ISqliteManager store, SPHelper.ISPDataProvider spDataProvider) : this(store)
        {
            _spDataProvider = spDataProvider;
        }

        /// <summary>The distinct users (by login) the collection found in the site collections.</summary>
        public async Task<int> GetActiveUsers(List<SMResource> resources)
        {
            return (await CollectedSites(resources)).SelectMany(s => s.Users).Select(u => u.LoginName)
                .Where(l => !string.IsNullOrEmpty(l)).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        }

        /// <summary>The audit rows (item creations and changes) of the filter's period; none without a data provider.</summary>
        public async Task<long> GetActivitiesCount(List<SMResource> resources, AuditFilter filter)
        {
            if (_spDataProvider == null || resources == null || resources.Count == 0)
                return 0;
            return (await _spDataProvider.GetAuditReports(resources, filter)).Count;
        }

        public async Task<int> GetSitesCount(List<SMResource> resources)
        {
            return (await CollectedSites(resources)).Count;
        }

        public async Task<int> GetWebsCount(List<SMResource> resources)
        {
            return (await CollectedSites(resources)).Sum(s => s.Webs.Count);
        }

        public async Task<int> GetExternalPrincipalsCount(List<SMResource> resources, bool distinct)
        {
            var guests = (await CollectedSites(resources)).SelectMany(s => s.Users).Where(u => u.IsExternal);
            return distinct ? guests.Select(u => u.LoginName).Distinct(StringComparer.OrdinalIgnoreCase).Count() : guests.Count();
        }

        public async Task<long> GetSitesTotalStorage(List<SMResource> resources)
        {
            return (await CollectedSites(resources)).Sum(s => s.Site.StorageUsed);
        }

        public async Task<SPO365Web> GetListAndLibrariesCount(List<SMResource> resources)
        {
            var lists = (await CollectedSites(resources)).SelectMany(s => s.Lists).ToList();
            return new SPO365Web
            {
                ListsCount = lists.Count(l => !l.IsLibrary),
                LibraryCount = lists.Count(l => l.IsLibrary),
                ItemsCount = lists.Sum(l => l.ItemCount)
            };
        }

        /// <summary>The stored data of each distinct site collection the resources belong to.</summary>
        /// <summary>The webs holding the most bytes in their libraries first; the filter's Limit caps the rows.</summary>
        public async Task<List<SPWebProperties>> GetTopWebsbySize(List<SMResource> resources, AuditFilter filter)
        {
            var webs = (await CollectedSites(resources)).SelectMany(Analytics.CollectedData.ToWebs)
                .OrderByDescending(w => w.TotalSize).ThenBy(w => w.Url).Cast<SPWebProperties>();
            return Analytics.CollectedData.Limit(webs, filter);
        }

        /// <summary>The sites using the most storage first; the filter's Limit caps the rows.</summary>
        public async Task<List<SPO365TenantSite>> GetTopSitesbySize(List<SMResource> resources, AuditFilter filter)
        {
            var sites = (await CollectedSites(resources)).Select(Analytics.CollectedData.ToSite<SPO365TenantSite>);
            var ordered = sites.OrderByDescending(s => s.StorageUsage).ThenBy(s => s.Title);
            return Analytics.CollectedData.Limit(ordered, filter);
        }

        private async Task<List<SiteCollectionData>> CollectedSites(List<SMResource> resources)
        {
            var sites = new List<SiteCollectionData>();
            foreach (var siteId in (resources ?? new List<SMResource>()).Select(r => r.SiteId).Distinct())
            {
                var data = await _store.GetSiteCollectionDataAsync(siteId);
                if (data != null)
                    sites.Add(data);
            }
            return sites;
        }
    }
}
