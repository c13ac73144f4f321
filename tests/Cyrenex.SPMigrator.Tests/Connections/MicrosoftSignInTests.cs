/*
 * Runs a full Microsoft sign-in against local identity, Graph and SharePoint servers: the consent
 * page is fetched and accepted, then turned into a stored sign-in whose token is checked and
 * refreshed. The global identity and Graph settings are pointed at the local servers first, so
 * every later call in the test goes there. Expiry is forced by moving the stored expiry time into
 * the past, once while refresh tokens work and once after they are revoked.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.WPF.App.Helper;
using GraphHost;
using IdentityHost;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Connections
{
    /// <summary>A Microsoft connection signs in (consent, code, tokens), is checked for expiry and refreshes its token.</summary>
    public class MicrosoftSignInTests
    {
        private static int _port = 7960;

        [Fact]
        public async Task ConsentGivesTokensThatStayValidAndRefreshUntilRevoked()
        {
            // Adding 3 reserves three ports per run: the first run gets 7963 and uses 7963 to
            // 7965, and the next run starts at 7966.
            int port = Interlocked.Add(ref _port, 3);
            var identity = IdentityServer.Start($"http://127.0.0.1:{port}");
            var graph = GraphServer.Start($"http://127.0.0.1:{port + 1}/v1.0");
            var sharePoint = SharePointServer.Start($"http://127.0.0.1:{port + 2}");
            try
            {
                IdentitySettings.Authority = identity.BaseUrl;
                GraphSettings.BaseUrl = graph.BaseUrl;
                graph.SharePointRootUrl = sharePoint.BaseUrl;
                // The app is registered under the migrator module's client ID with the scopes
                // SharePointAuth asks for, which is why the consent page must list exactly those
                // scopes.
                identity.AddApplication(IdentitySettings.ClientId(AuthenticationModule.SharePointMigrator), new SharePointAuth().Scopes);
                identity.AddAccount("ann@contoso.test", "secret", "Ann");
                var connection = new Connection
                {
                    SiteUrl = sharePoint.BaseUrl,
                    AuthenticationType = AuthenticationType.OAuth2,
                    IsAccessTokenAuth = true,
                    Credentials = new Basic { UserName = "ann@contoso.test", Password = "secret" }
                };
                var helper = new ConnectionHelper();

                // Nothing consented yet: the consent page comes back, listing the app's permissions.
                var page = await helper.GetConsentData(connection);
                Assert.Equal(new SharePointAuth().Scopes, OAuth2.GetScopes(page).Select(s => s.Value));
                await connection.AddOrUpdateMicrosoftConnections(new SharePointAuth(), OAuth2.Consent(page));

                var signIn = connection.MicrosoftConnections.Single();
                Assert.Equal("ann@contoso.test", signIn.DisplayableId);
                var config = new MigrationConfigPackage { MigrationModule = MigrationModule.SharePointOnline };
                // A token just issued must not count as expired.
                Assert.False(await helper.IsExpired(signIn, config));

                // A past token is refreshed; once the refresh tokens are revoked it stays expired.
                string oldToken = signIn.PrivateAccessToken;
                signIn.Expire = DateTime.Now.AddMinutes(-1);
                // IsExpired refreshes the past token and reports false when the refresh succeeds,
                // as the changed token on the next line shows.
                Assert.False(await signIn.IsExpired(MigrationModule.SharePointOnline));
                Assert.NotEqual(oldToken, signIn.PrivateAccessToken);
                identity.RevokeRefreshTokens();
                signIn.Expire = DateTime.Now.AddMinutes(-1);
                // With no usable refresh token the refresh fails, so the sign-in now counts as
                // expired.
                Assert.True(await signIn.IsExpired(MigrationModule.SharePointOnline));
            }
            finally
            {
                identity.Stop();
                graph.Stop();
                sharePoint.Stop();
            }
        }
    }
}
