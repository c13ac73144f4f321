using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Copies SharePoint groups, or users into a group, from the run's source site to its destination site.</summary>
    public interface ISKSharePointGroupMigrator : IDisposable
    {
        /// <summary>
        /// Creates each group in the destination site (under its mapped name) with its settings,
        /// owner and members, one report row a group.
        /// </summary>
        Task StartMigrateGroups(List<SKPeopleOrGroupInfo> groups);

        /// <summary>Adds the users (under their mapped accounts) to the destination group, one report row a user.</summary>
        Task MigrateGroupUsers(List<SKPeopleOrGroupInfo> users, SKPeopleOrGroupInfo destinationGroup);
    }
}
