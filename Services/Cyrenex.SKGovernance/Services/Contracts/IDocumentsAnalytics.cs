using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Contracts
{
    /// <summary>The document reports over the chosen resources, computed from what the data-collection jobs stored.</summary>
    public interface IDocumentsAnalytics : IDisposable
    {
        /// <summary>The libraries holding documents, most documents first (the filter's Limit caps the rows).</summary>
        Task<List<SPListProperties>> GetTopLibrariesWithHighestDocuments(List<SMResource> resources, AuditFilter filter);

        Task<List<ActivityData>> GetDocumentActivitiesByDepartment(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, AuditFilter filter);

        Task<TotalActivityCount<SMUser>> GetTopUsersWithHighestActivities(List<SMResource> resources, AuditFilter filter);

        Task<TotalActivityCount<SMUser>> GetTopExternalUsersWithHighestActivities(List<SMResource> resources, AuditFilter filter);

        Task<List<SMItem>> GetInActiveDocuments(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, AuditFilter filter);

        Task<List<SMItem>> GetUniquePermissionDocuments(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, int limit);

        Task<List<SMItem>> GetExternallySharedDocuments(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, int limit);

        Task<List<SMItem>> GetDocumentProperties(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, int limit);

        Task<List<SMResource>> GetTopSitesWithoutDocumentActivities(List<SMResource> resources, AuditFilter filter);

        Task<TotalActivityCount<SPListProperties>> GetTopLibrarieswithHihestDocumentActivities(List<SMResource> resources, AuditFilter filter);

        /// <summary>The files of the list, each with its size (the largest-files grid sorts them).</summary>
        Task<List<SPItemProperties>> GetItemPropertiesOfFile(Cyrenex.SPMigrator.Helper.Common.Connection connection, SMList list);

        /// <summary>The folders of the list with the files, folders and bytes below each; at most filter.Limit (above 0), most files first.</summary>
        Task<List<SPFolderProperties>> GetFolderProperties(Cyrenex.SPMigrator.Helper.Common.Connection connection, SMList list, AuditFilter filter);

        /// <summary>The site pages (.aspx files) most acted on (their saved versions) in the resources' site collections; at most limit (above 0).</summary>
        Task<List<DocumentAnalytics>> GetPopularPages(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, int limit, bool forceRefresh);

        /// <summary>The documents (library files other than pages) most acted on; at most limit (above 0).</summary>
        Task<List<DocumentAnalytics>> GetPopularDocuments(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, int limit, bool forceRefresh);
    }
}
