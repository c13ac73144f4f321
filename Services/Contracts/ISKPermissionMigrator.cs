using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Gives destination items the permissions their source items had.</summary>
    public interface ISKPermissionMigrator : IDisposable
    {
        /// <summary>
        /// Stops the item's inheritance and grants each principal its permission levels (comma
        /// separated). keepInheritedAssignments keeps the assignments the item inherited.
        /// </summary>
        Task MigrateItemPermission(SKListOrLibrary destList, List<PermissionInfo> permissions, int itemId, string itemName,
            string sourceItemUrl, string destItemUrl, bool keepInheritedAssignments);

        /// <summary>
        /// Copies the permission levels (role definitions) to the run's destination web, each under
        /// its mapped name when it has one, one report row a level.
        /// </summary>
        Task StartMigratePermissions(List<SKPermission> permissions);
    }
}
