using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Connectors.Contracts
{
    /// <summary>
    /// This interface defines methods for migrating content between SC (Source Content) and SharePoint List or Library.
    /// </summary>
    public interface ISCContentMigrator : IDisposable
    {
        /// <summary>
        /// Start Content migration when source is SharePoint (selected items type is SCStorageEntry)
        /// </summary>
        /// <param name="itemsToMigrate"></param>
        /// <param name="destList"></param>
        /// <param name="destFolderUrl"></param>
        /// <param name="CMTemplateMessage"></param>
        /// <param name="importOptions"></param>
        /// <param name="srcSiteUrl"></param>
        /// <param name="srcSitename"></param>
        /// <param name="srcFields"></param>
        /// <returns></returns>
        Task StartContentMigration(Tuple<List<SCFolder>, List<SCFile>> itemsToMigrate, SKListOrLibrary destList,
            string destFolderUrl, ContentMigrationTemplateMessage CMTemplateMessage, ImportCopyOptionsMessage importOptions,
            string srcSiteUrl, string srcSitename, List<SKField> srcFields);
        /// <summary>
        /// Migrates list items given as rows of a DataTable into destList, under destFolderUrl. The
        /// source fields let source columns be matched to destination fields, and nodeType gives
        /// the kind of items.
        /// </summary>
        Task MigreateListItems(System.Data.DataTable listItemsTable, SKListOrLibrary destList,
            ContentMigrationTemplateMessage CMTemplateMessage, string destFolderUrl, string srcSiteUrl,
            string srcSitename, List<SKField> srcFields, string nodeType);
        /// <summary>
        /// Get unique permission for an item
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        Task<Tuple<List<PermissionInfo>, List<WarningOrErrorTag>>> GetItemUniquePermissions(ActionType actionType, string itemId);
    }
}
