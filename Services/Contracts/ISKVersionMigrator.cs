using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Reading the version history of a source item.</summary>
    public interface ISKVersionMigrator : IDisposable
    {
        /// <summary>The versions of the item, oldest first, the last one current.</summary>
        Task<List<SKVersionLabel>> GetVersionLabels(Connection connection, string siteUrl, Guid listId, string itemId);
    }
}
