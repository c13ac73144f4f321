using System;
using System.Net;
using System.Threading;
using System.Web;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Slack;
using SlackHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Teams
{
    /// <summary>
    /// The Slack connection step's sign-in (browser page, then the code swapped for the user's token
    /// by SlackClient.IntializeConnection) against the Slack stand-in, and the stored-token opening
    /// the chat steps use (EncryptionService).
    /// </summary>
    public class SlackSignInTests : IDisposable
    {
        private static int _port = 12600;
        private readonly SlackServer _slack;

        public SlackSignInTests()
        {
            int port = Interlocked.Increment(ref _port);
            _slack = SlackServer.Start($"http://127.0.0.1:{port}/api");
            SlackSettings.BaseUrl = _slack.BaseUrl;
            var admin = _slack.AddUser("ada", "ada@contoso.test", isAdmin: true);
            _slack.SignInUserId = (string)admin["id"];
            _slack.ClientId = "client-1";
            _slack.ClientSecret = "secret-1";
        }

        /// <summary>What the browser brings back to the redirect address: the code (and the state sent).</summary>
        private string SignInInBrowser(string redirect, string state)
        {
            string url = SlacksConfig.AuthorizeUrl + "?user_scope=" + SlacksConfig.UserScope + "&client_id=client-1&redirect_uri=" + Uri.EscapeDataString(redirect) + "&state=" + state;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AllowAutoRedirect = false;
            using (var reply = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.Redirect, reply.StatusCode);
                var query = HttpUtility.ParseQueryString(new Uri(reply.Headers["Location"]).Query);
                Assert.Equal(state, query["state"]);
                return query["code"];
            }
        }

        [Fact]
        public void SignInGivesTheWorkspaceConnectionOfTheUserWhoSignedIn()
        {
            string state = SlacksConfig.RandomDataBase64url(32);
            string code = SignInInBrowser("http://127.0.0.1:1/slack/1/", state);

            using (var client = new SlackClient())
            {
                var connection = client.IntializeConnection($"code={code}&redirect_uri=http://127.0.0.1:1/slack/1/&client_id=client-1&client_secret=secret-1");

                Assert.Equal("T0001_" + _slack.SignInUserId, connection.Id);
                Assert.Equal("Workspace", connection.WorkSpace.Name);
                Assert.True(connection.AdminUser.IsAdmin);
                Assert.Equal("ada@contoso.test", connection.AdminUser.Profile.Email);
                // The token works for the workspace's calls.
                using (var signedIn = new SlackClient(connection))
                    Assert.Single(signedIn.GetUsers(true));

                // A code is swapped once only.
                var again = Assert.Throws<SlackApiException>(() => client.IntializeConnection($"code={code}&client_id=client-1&client_secret=secret-1"));
                Assert.Equal("invalid_code", again.Error);
            }
        }

        [Fact]
        public void StoredTokenOpensOnlyWithTheKeyItWasProtectedWith()
        {
            var service = new EncryptionService(SKConstant.EncryptionKey, null);
            var user = new M365DBUser { AccessToken = service.Encrypt("access-1"), RefreshToken = service.Encrypt("refresh-1") };
            Assert.NotEqual("access-1", user.AccessToken);

            string stored = user.AccessToken;
            service.DecryptTokenObject(user);
            Assert.Equal("access-1", user.AccessToken);
            Assert.Equal("refresh-1", user.RefreshToken);

            // Another key (or a value that is not a protected token) reads as no token.
            Assert.Null(new EncryptionService("other", null).Decrypt(stored));
            Assert.Null(service.Decrypt("not protected"));
        }

        public void Dispose() => _slack.Stop();
    }
}
