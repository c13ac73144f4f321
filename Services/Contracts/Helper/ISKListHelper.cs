using System;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>Finding and creating lists on a destination site.</summary>
    public partial interface ISKListHelper : IDisposable
    {
        /// <summary>Whether a list with this URL (or title) exists on the site, and its id.</summary>
        Task<Tuple<bool, string>> CheckIsListExists(Connection connection, string siteUrl, string listUrl);

        /// <summary>The list or library holding listUrl (its root folder, or a folder under it, such as a channel's); null when none.</summary>
        Task<SKListOrLibrary> GetListbyUrl(Connection connection, string siteUrl, string listUrl);

        /// <summary>The list with this id on the site, or null.</summary>
        Task<SKListOrLibrary> GetListById(Guid listId, Connection connection, string siteUrl);

        /// <summary>
        /// Creates the list described by list (Title, site-relative Url, BaseType, versioning) on the
        /// site, from the template feature when one is given, and returns it as created. Throws when
        /// a list with this URL or title already exists there.
        /// </summary>
        Task<SKListOrLibrary> CreateList(Connection connection, string siteUrl, SKListOrLibrary list, Guid templateFeatureId = default(Guid));
    }
}
