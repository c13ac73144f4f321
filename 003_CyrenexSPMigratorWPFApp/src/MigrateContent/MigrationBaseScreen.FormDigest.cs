using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrationBaseScreen
    {
        /// <summary>
        /// The form digests got for the screen's chosen connections, by site URL: what SharePoint asks
        /// with each change a run posts. Empty when the site gave none (its sign-in is not accepted).
        /// </summary>
        protected ConcurrentDictionary<string, string> ConnectionFormDigests { get; } = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A connection was picked: the digests got for the ones before it no longer hold.</summary>
        protected void ResetConnectionFormDigest()
        {
            ConnectionFormDigests.Clear();
        }

        /// <summary>
        /// Asks the sites of the connections now picked (the pickers' source and target) for a fresh form
        /// digest in the background, so a run starts with one instead of asking before its first change.
        /// A connection signed in through Microsoft asks with its access token.
        /// </summary>
        protected void RequestForByPassFormDigest()
        {
            var connections = new[] { SourceConnectionExplorer?.Connection, TargetConnectionExplorer?.Connection }
                .Where(c => c != null && !string.IsNullOrEmpty(c.SiteUrl)).ToList();
            foreach (var connection in connections)
                Task.Run(() => RequestFormDigest(connection));
        }

        private void RequestFormDigest(Connection connection)
        {
            try
            {
                using (var service = new SKWebService(connection, connection.SiteUrl, MigrationConfig))
                    ConnectionFormDigests[connection.SiteUrl] = service.GetUpdatedFormDigest(connection.IsAccessTokenAuth) ?? string.Empty;
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex, $"RequestForByPassFormDigest: no form digest from {connection.SiteUrl}.");
            }
        }
    }
}
