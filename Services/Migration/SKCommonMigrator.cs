/*
 * Reads the site features of a SharePoint web and activates a feature there, synchronously, with
 * each result wrapped in an already completed task. Both methods resolve the web through the base
 * class's Web(connection, url).
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Site features of a destination.</summary>
    public class SKCommonMigrator : SharePointServiceBase, ISKCommonMigrator
    {
        public SKCommonMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task<List<OOBFeature>> GetFetureFromPage(string siteUrl, Connection connection, bool isSiteCollectionUrl = false)
        {
            var web = Web(connection, siteUrl);
            // A site collection URL lists features with scope "Site", any other URL those with
            // scope "Web". Each OOBFeature gets the matching enum scope.
            string scope = isSiteCollectionUrl ? "Site" : "Web";
            // ToList runs inside the lock, so the features are enumerated while holding the
            // server's SyncRoot.
            lock (web.Server.SyncRoot)
            {
                return Task.FromResult(web.Features.Where(f => f.Scope == scope)
                    .Select(f => new OOBFeature { Id = f.Id, IsHidden = f.IsHidden, Scope = isSiteCollectionUrl ? FeatureScope.Site : FeatureScope.Web })
                    .ToList());
            }
        }

        public Task<bool> ActivateFeature(OOBFeature feature, Connection connection, string siteUrl)
        {
            // Unlike the read above, this call takes no lock.
            return Task.FromResult(Web(connection, siteUrl).ActivateFeature(feature.Id));
        }
    }
}
