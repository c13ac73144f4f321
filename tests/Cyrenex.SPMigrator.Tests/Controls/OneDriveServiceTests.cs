/*
 * Exercises the OneDrive service against local Graph and identity servers. The first test lists
 * with one item per page, then lists items another user shared and reads inside them, expecting
 * those requests to go to the owner's drive. The second test signs in twice with the authorization
 * code flow on one service instance. It shows that the second token replaces the first, so the
 * listing shows the second account's file. The second test saves and restores the static
 * CloudConfig URLs it changes.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Cloud.OneDrive;
using Cyrenex.SPMigrator.SKModels.Cloud;
using GraphHost;
using IdentityHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Controls
{
    /// <summary>The service behind the OneDrive explorer and import, against Graph's stand-in.</summary>
    public class OneDriveServiceTests
    {
        private static int _port = 10460;

        [Fact]
        public void ListsEveryPageAndReadsSharedFoldersFromTheirOwnDrive()
        {
            int port = Interlocked.Increment(ref _port);
            var server = GraphServer.Start($"http://127.0.0.1:{port}/v1.0");
            try
            {
                CloudConfig.OneDriveConfig.ApiBaseUrl = server.BaseUrl;
                // AddUser returns an object whose "id" entry is the user ID that the drive calls
                // below use.
                var me = (string)server.AddUser("Me", "me@example.com")["id"];
                var bob = (string)server.AddUser("Bob", "bob@example.com")["id"];
                server.SignedInUserId = me;
                var docs = (string)server.AddDriveItem(me, null, "Docs")["id"];
                server.AddDriveItem(me, null, "a.txt", new byte[] { 1 });
                server.AddDriveItem(me, docs, "b.txt", new byte[] { 1, 2 });
                var team = (string)server.AddDriveItem(bob, null, "Team")["id"];
                server.AddDriveItem(bob, team, "plan.docx", new byte[] { 1, 2, 3 });
                // The shared folder stays in the other user's drive and reaches the signed-in user
                // only through this share.
                server.ShareDriveItem(bob, team, me);
                // One item per page: the two root items need two pages, so a listing that stopped
                // at the first page would lose a.txt.
                server.DrivePageSize = 1;

                var service = new OneDriveService { OneDriveToken = new CloudToken { AccessToken = "t", ExpiresOn = System.DateTime.Now.AddHours(1) } };
                var root = service.GetFolderItemsAsync(null, false).Result.Items;
                Assert.Equal(new[] { "Docs", "a.txt" }, root.Select(i => i.Name).ToArray());
                // ChildCount is expected to count the single file inside Docs.
                Assert.Equal(1, root[0].FolderType.ChildCount);

                // True lists the items shared with the signed-in user instead of that user's own
                // root.
                var shared = Assert.Single(service.GetFolderItemsAsync(null, true).Result.Items);
                Assert.NotNull(shared.RemoteItem);
                var plan = Assert.Single(service.GetFolderItemsAsync(shared, false).Result.Items);
                Assert.Same(shared, plan.ParentItem);
                // The download takes its drive ID from the shared folder's entry, not from the
                // signed-in user's drive.
                Assert.Equal(3, service.DownloadFile(plan.Id, plan.Parent.DriveId).Length);
                // The request log shows the children were fetched from the owner's drive,
                // addressed by that drive's ID and the folder's ID.
                Assert.Contains("GET drives/" + GraphServer.DriveIdOf(bob) + "/items/" + team + "/children", server.Requests);
            }
            finally
            {
                server.Stop();
            }
        }

        // OneDrive sign-in as the screen runs it (code for a token), then "Sign in with another account": the screen's sign-out
        // (LoadSourceExplorer) only sends its browser to the logout page, so what the product itself does is the second code
        // exchange, whose token replaces the first account's in the service the explorer lists with.
        [Fact]
        public void SignInWithAnotherAccountListsTheOtherAccountsDrive()
        {
            int port = Interlocked.Add(ref _port, 2);
            var graph = GraphServer.Start($"http://127.0.0.1:{port}/v1.0");
            var identity = IdentityServer.Start($"http://127.0.0.1:{port + 1}/common");
            var config = CloudConfig.OneDriveConfig;
            // Kept so that finally can put the static config back for the tests that run later.
            var (apiBase, authBase) = (config.ApiBaseUrl, config.AuthBaseUrl);
            try
            {
                (config.ApiBaseUrl, config.AuthBaseUrl) = (graph.BaseUrl, identity.BaseUrl);
                identity.AddApplication(config.ClientId, new string[0]);
                // Each account gets an identity login and a Graph user whose root holds one file
                // named after it, so a listing shows which account's token is in use.
                foreach (var name in new[] { "ann", "bob" })
                {
                    identity.AddAccount(name + "@contoso.com", "pw", name);
                    graph.AddDriveItem((string)graph.AddUser(name, name + "@contoso.com")["id"], null, name + ".txt", new byte[] { 1 });
                }
                var service = new OneDriveService();
                string Drive(string login)
                {
                    // Posts the sign-in form; Send does not follow the redirect, so Location holds
                    // the redirect URI with the code in its query. A refused sign-in gives a null
                    // Location, and new Uri then throws and fails the test here.
                    string code = HttpUtility.ParseQueryString(new Uri(Send("POST", config.AuthBaseUrl + "/oauth2/v2.0/authorize", $"client_id={config.ClientId}&scope=offline_access&response_type=code&redirect_uri={config.RedirectUri}&login={login}&passwd=pw").Location).Query)["code"];
                    // Exchanges the code for a token held by the shared service, replacing any
                    // earlier one.
                    service.InitializeAccessToken($"client_id={config.ClientId}&redirect_uri={config.RedirectUri}&client_secret={config.ClientSecret}&code={code}&grant_type=authorization_code");
                    return service.GetFolderItemsAsync(null, false).Result.Items.Single().Name;
                }

                Assert.Equal("ann.txt", Drive("ann@contoso.com"));
                // Same service, second account: only a replaced token gives the second account's
                // file here.
                Assert.Equal("bob.txt", Drive("bob@contoso.com"));
            }
            finally
            {
                (config.ApiBaseUrl, config.AuthBaseUrl) = (apiBase, authBase);
                identity.Stop();
                graph.Stop();
            }
        }

        /// <summary>A browser's request: the answer's status and redirect, the redirect not followed.</summary>
        private static (HttpStatusCode Status, string Location) Send(string method, string url, string form)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            (request.Method, request.AllowAutoRedirect) = (method, false);
            // A null form sends no body and no content type.
            if (form != null)
            {
                request.ContentType = "application/x-www-form-urlencoded";
                using (var writer = new System.IO.StreamWriter(request.GetRequestStream()))
                    writer.Write(form);
            }
            // GetResponse throws WebException on error statuses: those that carry a response
            // return their status with no Location, and failures without a response propagate.
            try { using (var response = (HttpWebResponse)request.GetResponse()) return (response.StatusCode, response.Headers["Location"]); }
            catch (WebException ex) when (ex.Response is HttpWebResponse response) { using (response) return (response.StatusCode, null); }
        }
    }
}
