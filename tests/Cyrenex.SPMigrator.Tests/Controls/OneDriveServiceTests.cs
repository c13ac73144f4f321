using System.Linq;
using System.Threading;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Cloud.OneDrive;
using Cyrenex.SPMigrator.SKModels.Cloud;
using GraphHost;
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
                var me = (string)server.AddUser("Me", "me@example.com")["id"];
                var bob = (string)server.AddUser("Bob", "bob@example.com")["id"];
                server.SignedInUserId = me;
                var docs = (string)server.AddDriveItem(me, null, "Docs")["id"];
                server.AddDriveItem(me, null, "a.txt", new byte[] { 1 });
                server.AddDriveItem(me, docs, "b.txt", new byte[] { 1, 2 });
                var team = (string)server.AddDriveItem(bob, null, "Team")["id"];
                server.AddDriveItem(bob, team, "plan.docx", new byte[] { 1, 2, 3 });
                server.ShareDriveItem(bob, team, me);
                server.DrivePageSize = 1;

                var service = new OneDriveService { OneDriveToken = new CloudToken { AccessToken = "t", ExpiresOn = System.DateTime.Now.AddHours(1) } };
                var root = service.GetFolderItemsAsync(null, false).Result.Items;
                Assert.Equal(new[] { "Docs", "a.txt" }, root.Select(i => i.Name).ToArray());
                Assert.Equal(1, root[0].FolderType.ChildCount);

                var shared = Assert.Single(service.GetFolderItemsAsync(null, true).Result.Items);
                Assert.NotNull(shared.RemoteItem);
                var plan = Assert.Single(service.GetFolderItemsAsync(shared, false).Result.Items);
                Assert.Same(shared, plan.ParentItem);
                Assert.Equal(3, service.DownloadFile(plan.Id, plan.Parent.DriveId).Length);
                Assert.Contains("GET drives/" + GraphServer.DriveIdOf(bob) + "/items/" + team + "/children", server.Requests);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
