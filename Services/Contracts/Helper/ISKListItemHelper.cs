using System;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>List-level and item-level settings of a destination list.</summary>
    public partial interface ISKListItemHelper : IDisposable
    {
        /// <summary>Turns versioning of the list on or off, on the server and on destList.</summary>
        Task ToggleLibVersioning(SKListOrLibrary destList, Connection connection, string siteUrl, bool enableVersioning);

        /// <summary>Declares the destination item a record when the source item is one.</summary>
        Task SetItemAsRecord(object sourceItem, int destItemId, SKListOrLibrary destList, string destSiteUrl, string srcSiteUrl);
    }
}
