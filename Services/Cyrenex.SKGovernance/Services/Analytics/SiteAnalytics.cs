/*
 * Builds the site collection reports. Each method reads the stored data for the resources through
 * CollectedData.Of and turns it into site or web models with CollectedData.ToSite or ToWebs. It
 * then filters and ranks them and passes the result to CollectedData.Limit with the caller's
 * filter. The activity-based reports use the period from AuditPeriod.Of and the current UTC time,
 * comparing stored modification dates with it. The class holds only the store reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper.Common;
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
            // Largest storage usage first, with ties ordered by title.
            return CollectedData.Limit(sites.OrderByDescending(s => s.StorageUsage).ThenBy(s => s.Title), filter);
        }

        public async Task<List<SPSiteProperties>> GetActiveAndInActiveSites(List<SMResource> resources, AuditFilter filter)
        {
            var (from, to) = AuditPeriod.Of(filter, DateTime.UtcNow);
            // ToList builds the sites once, so the IsActive values set in the loop are on the same
            // objects that are then sorted and returned.
            var sites = (await CollectedData.Of(_store, resources)).Select(ToSiteProperties).ToList();
            foreach (var site in sites)
                site.IsActive = site.LastContentModifiedDate >= from && site.LastContentModifiedDate <= to;
            // Descending order on the boolean puts active sites first, each group then ordered by
            // title.
            return CollectedData.Limit(sites.OrderByDescending(s => s.IsActive).ThenBy(s => s.Title), filter);
        }

        /// <summary>The webs of the chosen sites (their sub webs only with excludeRootWeb), by site and address.</summary>
        public async Task<List<SPWebProperties>> GetSubWebStatistics(List<SMResource> resources, AuditFilter filter, bool excludeRootWeb)
        {
            var webs = (await CollectedData.Of(_store, resources)).SelectMany(CollectedData.ToWebs)
                .Where(w => !excludeRootWeb || w.DepthCount > 0);
            return CollectedData.Limit(webs.OrderBy(w => w.SiteCollectionUrl).ThenBy(w => w.Url).Cast<SPWebProperties>(), filter);
        }

        /// <summary>
        /// Sites ranked by their document activity in the period: the lists whose items changed
        /// within it (the store keeps no audit log, so changes stand for activities).
        /// </summary>
        public async Task<List<PropertyCount<SMResource>>> GetTopSitesWithActivities(List<SMResource> resources, AuditFilter filter)
        {
            var (from, to) = AuditPeriod.Of(filter, DateTime.UtcNow);
            var sites = (await CollectedData.Of(_store, resources)).Select(d => new PropertyCount<SMResource>
            {
                Property = CollectedData.ToSite<SPO365TenantSite>(d),
                Count = d.Lists.Count(l => l.LastItemModifiedDate >= from && l.LastItemModifiedDate <= to)
            }).Where(s => s.Count > 0);
            return CollectedData.Limit(sites.OrderByDescending(s => s.Count).ThenBy(s => s.Property.Title), filter);
        }

        /// <summary>Sites whose content changed within the period, the latest first.</summary>
        public async Task<List<SPO365TenantSite>> GetRecentActiveSites(List<SMResource> resources, AuditFilter filter)
        {
            var (from, to) = AuditPeriod.Of(filter, DateTime.UtcNow);
            var sites = (await CollectedData.Of(_store, resources)).Select(CollectedData.ToSite<SPO365TenantSite>)
                .Where(s => s.LastActivityOn >= from && s.LastActivityOn <= to);
            return CollectedData.Limit(sites.OrderByDescending(s => s.LastActivityOn), filter);
        }

        /// <summary>Sites ranked by page views, then by pages visited, as collected.</summary>
        public async Task<List<SPO365TenantSite>> GetTopSitesWithVisitsAndUniqueViewsDetails(Connection connection, List<SMResource> resources, AuditFilter filter)
        {
            var sites = (await CollectedData.Of(_store, resources)).Select(CollectedData.ToSite<SPO365TenantSite>);
            // Ties on page views are broken by pages visited, then by title.
            return CollectedData.Limit(sites.OrderByDescending(s => s.PageViews).ThenByDescending(s => s.PagesVisited).ThenBy(s => s.Title), filter);
        }

        /// <summary>Sites that have external or orphaned users, the most first.</summary>
        public async Task<List<SPO365TenantSite>> GetTopSitesWithExternalAndOrphanUsersDetails(List<SMResource> resources, AuditFilter filter)
        {
            var sites = (await CollectedData.Of(_store, resources)).Select(CollectedData.ToSite<SPO365TenantSite>)
                .Where(s => s.ExternalUsers + s.OrphanUsers > 0);
            return CollectedData.Limit(sites.OrderByDescending(s => s.ExternalUsers + s.OrphanUsers).ThenBy(s => s.Title), filter);
        }

        private static SPSiteProperties ToSiteProperties(SiteCollectionData data)
        {
            var site = CollectedData.ToSite<SPSiteProperties>(data);
            // Counts every stored web of the site collection.
            site.TotalWebsCount = data.Webs.Count;
            return site;
        }

        /// <summary>
        /// Does nothing. The store passed in is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
