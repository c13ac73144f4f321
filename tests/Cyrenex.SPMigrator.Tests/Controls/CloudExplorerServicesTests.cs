/*
 * Runs the Box and Dropbox services against local servers after pointing the static CloudConfig
 * base URLs at them. The Box test uses an admin token to list users, then sets UserId to browse a
 * plain user's folder as that user. A token issued to the plain user is refused the users list
 * with 403. The Dropbox test sets the page size below the number of files, so a full listing has
 * to span pages.
 */
using System.Linq;
using System.Net;
using System.Threading;
using CloudStorageHost;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Cloud.Box;
using Cyrenex.SPMigrator.Services.Cloud.DropBox;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Controls
{
    /// <summary>The services behind the Box and Dropbox explorers, against the cloud stand-ins.</summary>
    public class CloudExplorerServicesTests
    {
        private static int _port = 9940;

        [Fact]
        public void BoxAdminBrowsesAsUserAndPlainUserIsRefusedTheUsersList()
        {
            int port = Interlocked.Increment(ref _port);
            var server = BoxServer.Start($"http://127.0.0.1:{port}");
            try
            {
                // One server answers both API and auth calls, so both base URLs take its address.
                CloudConfig.BoxConfig.ApiBaseUrl = CloudConfig.BoxConfig.AuthBaseUrl = server.BaseUrl;
                string admin = server.AddUser("Admin", "admin@example.com", "admin");
                string ann = server.AddUser("Ann", "ann@example.com");
                // "0" is the ID the root listing asks for below, so the folder sits at the root.
                string folder = server.AddFolder("0", "Reports", ann);
                server.AddFile(folder, "q1.xlsx", ann, new byte[] { 1, 2, 3 });

                var service = new BoxService { BoxToken = new CloudToken { AccessToken = server.IssueToken(admin) } };
                Assert.Equal("Admin", service.GetCurrentUserDetails().Name);
                // With the admin token every user is listed, the admin included, in the order they
                // were added.
                Assert.Equal(new[] { "Admin", "Ann" }, service.GetUsersOrGroups(false).Select(u => u.Name).ToArray());

                // Setting UserId makes later calls act as that user, which the listed file's
                // AsUserId reflects.
                service.UserId = ann;
                var root = service.GetFolderItems(new BoxItem { Id = "0" });
                var reports = Assert.Single(root);
                Assert.Equal(BoxModelItemType.Folder, reports.Type);
                var file = Assert.Single(service.GetFolderItems(reports));
                // Each child keeps a reference to the very item that was listed, not to an equal
                // copy.
                Assert.Same(reports, file.Parent);
                Assert.Equal(ann, file.AsUserId);
                Assert.Equal(3, service.DownloadFile(file).Length);

                var plain = new BoxService { BoxToken = new CloudToken { AccessToken = server.IssueToken(ann) } };
                var ex = Assert.Throws<WebException>(() => plain.GetUsersOrGroups(true));
                // The refusal surfaces as a WebException whose response carries the status.
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)ex.Response).StatusCode);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void DropboxListsEveryPageAndLinksChildrenToTheirFolder()
        {
            int port = Interlocked.Increment(ref _port);
            var server = DropboxServer.Start($"http://127.0.0.1:{port}");
            try
            {
                CloudConfig.DropboxConfig.ApiBaseUrl = server.BaseUrl;
                // Two items per page with three files makes the folder listing span two pages; a
                // listing that stopped after the first page would lose c.txt.
                server.PageSize = 2;
                server.AddFolder("/Docs");
                server.AddFile("/Docs/a.txt", new byte[] { 1 });
                server.AddFile("/Docs/b.txt", new byte[] { 1, 2 });
                // Marked shared so that its entry must carry SharingInfo.
                server.AddFile("/Docs/c.txt", new byte[] { 1, 2, 3 }, shared: true);
                var service = new DropboxService { Token = new CloudToken { AccessToken = server.IssueToken("u1") } };

                var root = service.GetFolderContents(new FileSystemObject { Path = "/" }, false).Result;
                var docs = Assert.Single(root);
                Assert.Equal(SKFileSystemObjectType.Folder, docs.ItemType);

                var files = service.GetFolderContents(docs, false).Result;
                Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, files.Select(f => f.Name).ToArray());
                Assert.All(files, f => Assert.Same(docs, f.Parent));
                Assert.NotNull(files[2].SharingInfo);
                Assert.Equal(3, service.DownloadFile("/Docs/c.txt").Result.Length);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
