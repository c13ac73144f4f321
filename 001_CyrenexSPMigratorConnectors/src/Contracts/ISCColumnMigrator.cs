using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Connectors.Contracts
{
    /// <summary>
    /// Migrating list columns from Source Content to a SharePoint list
    /// </summary>
    public interface ISCColumnMigrator
    {
        /// <summary>
        /// Adds the given fields as columns of the destination list and returns the columns created.
        /// </summary>
        /// <param name="listMigrationInfo"></param>
        /// <param name="fields"></param>
        /// <returns></returns>
        Task<List<SKField>> CreateListColumns(SCListMigrationInfo listMigrationInfo, List<SKField> fields);
    }
}
