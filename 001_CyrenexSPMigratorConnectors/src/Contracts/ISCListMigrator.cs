using System.Threading.Tasks;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Connectors.Contracts
{
    /// <summary>
    /// Migrating list/library items from Source Content to SharePoint
    /// </summary>
    public interface ISCListMigrator
    {
        /// <summary>
        /// SC to SharePoint list/library migration
        /// </summary>
        /// <param name="scList"></param>
        /// <param name="destSiteUrl"></param>
        /// <param name="isDependentList"></param>
        /// <returns></returns>
        Task<SKListOrLibrary> MigrateList(SCListOrLibrary scList, string destSiteUrl, bool isDependentList = false);
    }
}
