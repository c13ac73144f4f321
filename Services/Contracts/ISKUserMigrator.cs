using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Copies site users from the run's source site to its destination site.</summary>
    public interface ISKUserMigrator : IDisposable
    {
        /// <summary>
        /// Adds each user to the destination site under its mapped account (the run's user or
        /// group mappings) or its own login name, one report row a user.
        /// </summary>
        Task StartMigrateUsers(List<SKPeopleOrGroupInfo> users);
    }
}
