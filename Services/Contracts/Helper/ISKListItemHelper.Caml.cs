using System.Data;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>Running a CAML query against a list, for the CAML query builder.</summary>
    public partial interface ISKListItemHelper
    {
        /// <summary>
        /// The items the CAML query (ViewFields, Query and QueryOptions as the query builder writes
        /// them) returns from the list, one row each: the ID and the query's ViewFields, or every
        /// field of the list when it names none.
        /// </summary>
        Task<DataTable> GetItemsByCamlQuery(SKListOrLibrary list, Connection connection, string siteUrl, string camlQuery);
    }
}
