using System;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>Finding lists on a destination site.</summary>
    public interface ISKListHelper : IDisposable
    {
        /// <summary>Whether a list with this URL (or title) exists on the site, and its id.</summary>
        Task<Tuple<bool, string>> CheckIsListExists(Connection connection, string siteUrl, string listUrl);

        /// <summary>The list with this id on the site, or null.</summary>
        Task<SKListOrLibrary> GetListById(Guid listId, Connection connection, string siteUrl);
    }
}
