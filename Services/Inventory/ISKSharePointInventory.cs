using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Inventory;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Inventory
{
    /// <summary>
    /// Lists what a SharePoint source holds (webs, lists and libraries with their item counts and
    /// sizes) as inventory rows of the run's report (MigrationConfigPackage.SPInventoryItems).
    /// </summary>
    public interface ISKSharePointInventory : IDisposable
    {
        /// <summary>Every web of the selected web applications' (servers') site collections, with their lists.</summary>
        Task StartInventoryOnWebApplication(List<Resource> webApplications, ImportCopyOptionsMessage options);

        /// <summary>The selected lists and libraries (the webs selected beside them too).</summary>
        Task StartInventoryForLists(List<Resource> lists, ImportCopyOptionsMessage options);

        /// <summary>
        /// The selected webs and their lists, and with includeSubWebs their sub-sites; totals
        /// adds up what was found, processedWebs keeps the URLs already walked (each web once).
        /// </summary>
        Task StartInventoryForWebs(List<Resource> webs, ImportCopyOptionsMessage options, InventoryCommonModel totals, List<string> processedWebs, bool includeSubWebs);
    }
}
