using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.IServices;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Connectors
{
    /// <summary>
    /// A SharePoint site's content read through the connection it was made with: the site data
    /// provider's reads, run off the calling thread.
    /// </summary>
    public class SPWebContent : ISPContentService
    {
        private readonly SPDataProvider _provider;

        public SPWebContent(Connection connection, string siteUrl, IMigrationBaseFactory migrationBaseFactory)
        {
            _provider = new SPDataProvider(connection, siteUrl, migrationBaseFactory);
        }

        public Task<List<SKContentTypeBase>> GetListContentTypes(Guid listId, string listTitle)
        {
            return Task.Run(() => _provider.GetListContentTypes(listId, listTitle));
        }
    }
}
