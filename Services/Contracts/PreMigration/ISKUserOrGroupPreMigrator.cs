using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.PreMigration
{
    /// <summary>Checks, before a user or group copy, what would happen to each selected user or group.</summary>
    public interface ISKUserOrGroupPreMigrator : IDisposable
    {
        /// <summary>
        /// Reports each user: a failure when it is gone from the source, a warning when the
        /// destination already holds its (mapped) account, successful otherwise. Nothing is written.
        /// </summary>
        Task StartPreMigrationForUsers(List<SKPeopleOrGroupInfo> users);

        /// <summary>As for users, and a group whose owner or a member is gone from the source gets a warning.</summary>
        Task StartPreMigrationForGroups(List<SKPeopleOrGroupInfo> groups);
    }
}
