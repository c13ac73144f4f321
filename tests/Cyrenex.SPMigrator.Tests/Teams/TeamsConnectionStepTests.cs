using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using GraphHost;
using IdentityHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Teams
{
    /// <summary>
    /// The Microsoft 365 connection step of the Teams wizards: a password sign-in of the Teams app is
    /// refused until the account consents on the sign-in page; the consent's code then gives the
    /// connection its tokens, and Graph tells whether the tenant is an education tenant.
    /// </summary>
    public class TeamsConnectionStepTests
    {
        /// <summary>
        /// Shared by every test: each one takes two consecutive ports by adding 2. The first call
        /// returns 11702, used for identity, with 11703 for Graph.
        /// </summary>
        private static int _port = 11700;

        [Fact]
        public async Task PasswordSignInNeedsConsentThenGraphSaysNotAnEducationTenant()
        {
            int port = Interlocked.Add(ref _port, 2);
            var identity = IdentityServer.Start($"http://127.0.0.1:{port}");
            var graph = GraphServer.Start($"http://127.0.0.1:{port + 1}/v1.0");
            try
            {
                // These settings are static, so they are set here, before any sign-in or Graph
                // call, to send that traffic to this test's servers.
                IdentitySettings.Authority = identity.BaseUrl;
                GraphSettings.BaseUrl = graph.BaseUrl;
                var auth = new TeamsAuth(MigrationModule.SPToTeams);
                // The client id is the Teams migrator's, and the scopes are exactly those this
                // TeamsAuth asks for.
                identity.AddApplication(IdentitySettings.ClientId(AuthenticationModule.TeamsMigrator), auth.Scopes);
                identity.AddAccount("ann@contoso.test", "secret", "Ann");
                graph.AddUser("Ann", "ann@contoso.test");
                var signIn = new AuthorizeParameters { UserName = "ann@contoso.test", Password = "secret" };

                // With no consent given yet, the plain password sign-in is expected to throw.
                await Assert.ThrowsAsync<OAuth2Exception>(() => auth.GetAuthContextAsync(signIn));

                // A status other than 302 Found means the sign-in page answered with content
                // rather than redirecting straight back.
                var page = auth.Login("ann@contoso.test", "secret", string.Join(" ", auth.Scopes), true);
                Assert.NotEqual(HttpStatusCode.Found, page.StatusCode);
                var connection = new MicrosoftConnection { DisplayableId = "ann@contoso.test", AuthenticationModule = AuthenticationModule.TeamsMigrator };
                // OAuth2.Consent(page) supplies the consent result that UpdateConnection turns
                // into tokens. After it, the same password sign-in that failed above is expected
                // to succeed.
                await connection.UpdateConnection(OAuth2.Consent(page), MigrationModule.SPToTeams);
                Assert.False(string.IsNullOrEmpty(connection.PrivateAccessToken));
                Assert.NotNull(await auth.GetAuthContextAsync(signIn));

                using (var client = new TeamsClient(connection, new MigrationConfigPackage()))
                {
                    Assert.False(await client.IsEducationTeamsConnection());
                    Assert.False(string.IsNullOrEmpty((await client.GetCurrentUser()).TenantId));
                }
            }
            finally
            {
                graph.Stop();
                identity.Stop();
            }
        }

        // The step's add form on a new tenant: the account has not consented to the app, so it is saved without a
        // sign-in (the connection list then signs it in through the sign-in page and its consent); a wrong password is not saved.
        [Fact]
        public async Task AddFormSavesAnAccountThatHasNotYetConsented()
        {
            int port = Interlocked.Add(ref _port, 2);
            var identity = IdentityServer.Start($"http://127.0.0.1:{port}");
            // A unique temporary folder holds the connection store, and finally deletes it only if
            // it was created.
            var store = Path.Combine(Path.GetTempPath(), "ms-" + Guid.NewGuid().ToString("N"));
            try
            {
                IdentitySettings.Authority = identity.BaseUrl;
                identity.AddApplication(IdentitySettings.ClientId(AuthenticationModule.TeamsMigrator), new TeamsAuth(MigrationModule.FileSystemToTeams).Scopes);
                identity.AddAccount("ann@contoso.test", "secret", "Ann");
                var manager = new MicrosoftConnectionManager(store);
                // Each attempt gets a fresh form that shares one manager, so saves from both
                // attempts land in the same store.
                AddTeamConnectionViewModel Form(string password) => new AddTeamConnectionViewModel(manager, new Caliburn.Micro.EventAggregator(), null,
                    new MigrationConfigPackage { MigrationModule = MigrationModule.FileSystemToTeams }, Guid.NewGuid(), null, false, null) { UserName = "ann@contoso.test", Password = password };

                var wrong = Form("wrong");
                // A wrong password makes ConnectAsync return false and leaves the store empty.
                Assert.False(await wrong.ConnectAsync());
                Assert.Empty(manager.GetAllMicrosoftConnection());

                var form = Form("secret");
                Assert.True(await form.ConnectAsync());
                Assert.Equal("ann@contoso.test", Assert.Single(manager.GetAllMicrosoftConnection()).DisplayableId);
                // The saved connection carries no access token, because the account has not
                // consented yet.
                Assert.True(string.IsNullOrEmpty(form.MicrosoftConnection.PrivateAccessToken));
            }
            finally
            {
                identity.Stop();
                if (Directory.Exists(store))
                    Directory.Delete(store, true);
            }
        }
    }
}
