/*
 * Starts a fake Graph server on a loopback port and points GraphSettings at it. It seeds two
 * users, gives only Ann the Global Administrator role, then asks a fresh client for
 * IsGlobalAdministrator once with each user set as the signed-in account.
 */
using System.Threading;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using GraphHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Teams
{
    /// <summary>
    /// The tenant-admin check read from Graph me/memberOf: the signed-in account passes only when it
    /// holds the Global Administrator directory role.
    /// </summary>
    public class TenantAdminRoleTests
    {
        /// <summary>
        /// Shared by tests in this class; each test takes the next value atomically, so concurrent
        /// runs get distinct ports, the first being 23501.
        /// </summary>
        private static int _port = 23500;

        [Fact]
        public async Task TenantAdminPassesAndPlainUserFails()
        {
            int port = Interlocked.Increment(ref _port);
            var graph = GraphServer.Start($"http://127.0.0.1:{port}/v1.0");
            try
            {
                // Redirects client requests to the fake server, so it is set before any client is
                // created.
                GraphSettings.BaseUrl = graph.BaseUrl;
                var admin = graph.AddUser("Ann", "ann@contoso.test");
                var user = graph.AddUser("Bob", "bob@contoso.test");
                graph.AddDirectoryRole("Global Administrator", (string)admin["id"]);
                var connection = new MicrosoftConnection { PrivateAccessToken = "token" };
                graph.SignedInUserId = (string)admin["id"];

                using (var client = new GraphClient.GraphClient(connection, new CyrenexBaseConfig()))
                    Assert.True(await client.IsGlobalAdministrator());

                // The token and connection are reused; only the signed-in identity changes, so the
                // false result comes from Bob lacking the role.
                graph.SignedInUserId = (string)user["id"];
                using (var client = new GraphClient.GraphClient(connection, new CyrenexBaseConfig()))
                    Assert.False(await client.IsGlobalAdministrator());
            }
            finally
            {
                // Runs even when an assertion throws, so the server is always stopped.
                graph.Stop();
            }
        }
    }
}
