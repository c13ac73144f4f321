using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Contracts
{
    /// <summary>
    /// The list and library reports over the chosen resources, computed from what the
    /// data-collection jobs stored for their site collections. The filter's Limit caps the rows
    /// (0 for all); its period (DateFilter, or FromDateTime/ToDateTime) applies where a report
    /// reads dates.
    /// </summary>
    public interface IListAnalytics : IDisposable
    {
        /// <summary>Every list and library, most items first.</summary>
        Task<List<SPListProperties>> GetListProperties(List<SMResource> resources, AuditFilter filter);

        /// <summary>Lists and libraries without items.</summary>
        Task<List<SPListProperties>> GetEmptyListProperties(List<SMResource> resources, AuditFilter filter);

        /// <summary>Hidden lists and libraries.</summary>
        Task<List<SPListProperties>> GetHiddenListProperties(List<SMResource> resources, AuditFilter filter);

        /// <summary>Lists and libraries whose items changed within the period, in the filter's order (newest first by default).</summary>
        Task<List<SPListProperties>> GetModifiedLists(List<SMResource> resources, AuditFilter filter);

        /// <summary>Lists and libraries whose items did not change within the period.</summary>
        Task<List<SPListProperties>> GetListsWithNoActivities(List<SMResource> resources, AuditFilter filter);

        /// <summary>Lists and libraries holding items with permissions of their own, most such items first.</summary>
        Task<TotalActivityCount<SPListProperties>> GetListLibrariesByUniqueItems(Connection connection, List<SMResource> resources, AuditFilter filter);
    }
}
