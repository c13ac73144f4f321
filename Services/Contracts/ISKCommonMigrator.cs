using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Site-level work shared by the migrations, such as features.</summary>
    public interface ISKCommonMigrator : IDisposable
    {
        /// <summary>The features of the web (or of the site collection, at its root site).</summary>
        Task<List<OOBFeature>> GetFetureFromPage(string siteUrl, Connection connection, bool isSiteCollectionUrl = false);

        /// <summary>Activates the feature on the site; true when this call activated it.</summary>
        Task<bool> ActivateFeature(OOBFeature feature, Connection connection, string siteUrl);
    }
}
