using System;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.Services.Factory
{
    /// <summary>
    /// Makes a TService for a site: a new TImplementation built from the connection, the site URL
    /// and the run's factory (its constructor takes these three).
    /// </summary>
    public static class ConnectionFactory<TService, TImplementation> where TImplementation : TService
    {
        public static TService Invoke(Connection connection, string siteUrl, IMigrationBaseFactory migrationBaseFactory)
        {
            return (TService)Activator.CreateInstance(typeof(TImplementation), connection, siteUrl, migrationBaseFactory);
        }
    }
}
