using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>Reading the lists of a source site, their fields and views.</summary>
    public partial interface ISKListHelper
    {
        /// <summary>The lists and libraries of the web at siteUrl; with skipHidden, the system catalogs are left out.</summary>
        Task<List<SKListBase>> GetLists(Connection connection, string siteUrl, bool skipHidden);

        /// <summary>The site's lists and libraries (system catalogs left out), each with the size of its files in bytes.</summary>
        Task<List<SKListBase>> GetListsWithSize(Connection connection, string siteUrl);

        /// <summary>The fields of the list; with withHidden, fields no view shows come too, marked Hidden.</summary>
        Task<List<SKField>> GetListFields(SKListOrLibrary list, string siteUrl, Connection connection, bool withHidden);

        /// <summary>The views of the list, each with the fields it shows.</summary>
        Task<List<SKListViewDetail>> GetListViewDetail(Connection connection, string siteUrl, SKListOrLibrary list);
    }
}
