using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.PreMigration
{
    /// <summary>Checks, before a permission level copy, what would happen to each selected level.</summary>
    public interface ISKPermissionPreMigrator : IDisposable
    {
        /// <summary>
        /// Reports each permission level: a failure when it is gone from the source, a warning when
        /// the destination web already has it (under its mapped name), successful otherwise.
        /// </summary>
        Task StartPermissionLevelsPreMigrationCheck(List<SKPermission> permissions);
    }
}
