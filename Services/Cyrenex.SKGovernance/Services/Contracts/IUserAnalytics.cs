using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Contracts
{
    /// <summary>
    /// The user, group and permission reports over the chosen resources, computed from what the
    /// data-collection jobs stored. The filter's Limit caps the rows (0 for all).
    /// </summary>
    public interface IUserAnalytics : IDisposable
    {
        /// <summary>The users of each site collection, those given the most unique permissions first.</summary>
        Task<List<UserStatistics>> GetUserStatistics(Connection connection, List<SMResource> resources, AuditFilter filter);

        /// <summary>The external users (guests) of each site collection.</summary>
        Task<List<UserStatistics>> GetExternalUsers(Connection connection, List<SMResource> resources, AuditFilter filter);

        /// <summary>The groups of each site collection, those given the most unique permissions first.</summary>
        Task<List<GroupStatistics>> GetGroupStatistics(Connection connection, List<SMResource> resources, AuditFilter filter);

        /// <summary>The permissions given on objects with unique permissions.</summary>
        Task<List<UserPrevileges>> GetUsersWithHighestPrevileges(Connection connection, List<SMResource> resources, int limit, AuditFilter filter);

        Task<List<SMUser>> GetUsers(List<SMResource> resources, AuditFilter filter);

        Task<List<SMUser>> GetDeadAccounts(List<SMResource> resources, AuditFilter filter);

        Task<List<SMUser>> GetUsersWithNoActivity(List<SMResource> resources, AuditFilter filter);

        Task<TotalActivityCount<SMUser>> GetPopularUserActivities(List<SMResource> resources, AuditFilter filter);

        Task<TotalActivityCount<SMUser>> GetTopExternalUserActivities(List<SMResource> resources, AuditFilter filter);

        Task<TotalActivityCount<SMUser>> GetTopVisitors(List<SMResource> resources, AuditFilter filter);

        Task<List<ActivityData>> GetActivitiesByPlatform(Connection connection, List<SMResource> resources, DateTime from, DateTime to);

        Task<List<SPRoleAssignment>> GetRoleAssignments(List<SMResource> resources, AuditFilter filter);
    }
}
