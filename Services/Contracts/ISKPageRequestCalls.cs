using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>What the site copy options read from the destination farm's administration pages.</summary>
    public interface ISKPageRequestCalls : IDisposable
    {
        /// <summary>Where a copied site collection may be created: the root ("/"), then each managed path ("/sites/" ...).</summary>
        List<SiteCollectionPath> GetSiteCollectionPrefixes(string webId, Connection connection);

        /// <summary>The names of the quota templates a new site collection may take.</summary>
        List<string> GetSiteQuotaTemplates(Connection connection);
    }
}
