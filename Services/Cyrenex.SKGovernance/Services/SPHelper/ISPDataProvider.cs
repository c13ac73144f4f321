using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.SPHelper
{
    /// <summary>
    /// Reads what governance needs from SharePoint through a connection: the site collections it
    /// reaches, and everything a data-collection job collects from one of them.
    /// </summary>
    public interface ISPDataProvider : IDisposable
    {
        /// <summary>The site collection the connection was made to (ID is the site collection's id).</summary>
        Task<Resource> GetSite(Connection connection, int retryCount);

        /// <summary>The site collection the connection was made to, read again from the server.</summary>
        Task<Resource> GetSite(Connection connection, UpdateOption updateOption);

        /// <summary>The signed-in Microsoft 365 account with its tenant (id and name).</summary>
        Task<MicrosoftUser> GetCurrentUser(MicrosoftConnection microsoftConnection);

        /// <summary>
        /// Whether the account the server signs the connection in as has Full Control of the site
        /// collection at siteUrl (directly or through a group).
        /// </summary>
        Task<bool> IsCurrentUserSiteAdmin(Connection connection, string siteUrl);

        /// <summary>Every site collection of the tenant (server) the connection reaches.</summary>
        Task<List<Resource>> GetSiteCollectionsAsync(Connection connection);

        /// <summary>
        /// Reads the site collection at siteColUrl: its webs, lists and libraries with their items,
        /// users, groups and unique permissions.
        /// </summary>
        Task<SiteCollectionData> ReadSiteCollectionAsync(Connection connection, string siteColUrl);

        /// <summary>
        /// The audit rows of the resources' site collections in the filter's period (newest first,
        /// at most filter.Limit rows when it is above 0): the activities the server's own records
        /// show (an item's creation and its last change, by its author and editor).
        /// </summary>
        Task<List<AuditReportView>> GetAuditReports(List<SMResource> resources, AuditFilter auditFilter);

        /// <summary>
        /// One page (1-based; 0 is the first) of the audit rows whose column (a grid column's name,
        /// e.g. "User Name"; empty: any column) contains searchText, ignoring case; None gives every row.
        /// </summary>
        Task<List<AuditReportView>> GetAuditReports(List<SMResource> resources, AuditFilter auditFilter, string searchText,
            GovernanceItemsPerPage itemsPerPage, int pageIndex, string column);

        /// <summary>How many audit rows the search finds, over every page.</summary>
        Task<int> GetAuditReportsSearchCount(List<SMResource> resources, AuditFilter auditFilter, string searchText, string column);
    }
}
