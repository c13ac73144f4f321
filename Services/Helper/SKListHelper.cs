using System;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Helper
{
    /// <summary>Finds lists on a destination site.</summary>
    public class SKListHelper : SharePointServiceBase, ISKListHelper
    {
        public SKListHelper(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task<Tuple<bool, string>> CheckIsListExists(Connection connection, string siteUrl, string listUrl)
        {
            var list = Web(connection, siteUrl).GetListByUrl(listUrl);
            return Task.FromResult(Tuple.Create(list != null, list?.Id.ToString("d")));
        }

        public Task<SKListOrLibrary> GetListById(Guid listId, Connection connection, string siteUrl)
        {
            var list = Web(connection, siteUrl).GetListById(listId);
            return Task.FromResult(list == null ? null : SharePointRequest.ToModel(list));
        }
    }
}
