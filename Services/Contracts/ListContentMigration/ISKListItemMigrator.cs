using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.ListContentMigration
{
    /// <summary>Reads, writes and deletes the items of a destination list.</summary>
    public interface ISKListItemMigrator : IDisposable
    {
        /// <summary>Deletes the item with this id; returns true when it was deleted.</summary>
        Task<bool> DeleteItem(Connection connection, string siteUrl, SKListOrLibrary destList, string itemId);

        /// <summary>The list's items as list rows (z:row elements with ows_ attributes).</summary>
        Task<List<XmlNode>> GetListItems(Connection connection, string siteUrl, SKListOrLibrary destList);

        /// <summary>Adds an item with the values (itemId 0) or updates the item itemId; returns the item id.</summary>
        Task<int> CreateOrUpdateItem(Connection connection, string siteUrl, SKListOrLibrary destList, List<SKListItemFieldInfo> fieldValues, int itemId = 0);
    }
}
