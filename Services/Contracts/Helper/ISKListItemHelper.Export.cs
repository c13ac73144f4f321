using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>Reading the items of a source list, in one go or in batches, and their versions.</summary>
    public partial interface ISKListItemHelper
    {
        /// <summary>The rows of the list that pass the template's list filter.</summary>
        List<XmlNode> GetListItems(SKListOrLibrary list, Connection connection, SKMigrationTemplate template);

        /// <summary>
        /// The next batch of rows from position.startId on (the rows that pass the filter), moving
        /// position past it; an empty batch once position is past MaxIDInList.
        /// </summary>
        Task<List<XmlNode>> GetLargeListItemsByBatch(SKListOrLibrary list, ExportOptions exportOptions, SKListItemPosition position, SKMigrationTemplate template, List<SKField> fields);

        /// <summary>The lowest and highest item id of the list (0 and 0 when empty).</summary>
        Tuple<int, int> GetMinAndMaxItemId(Connection connection, string siteUrl, Guid listId);

        /// <summary>
        /// The versions to migrate from a version history, oldest first: all of them, or only the
        /// last versionCount (0 keeps all) when allVersions is off. Without includeMinorVersions,
        /// only major versions and the current one remain.
        /// </summary>
        List<ItemVersionInfo> GetAllItemVersions(List<SKVersionLabel> versions, bool includeMinorVersions, int versionCount, bool allVersions);
    }
}
