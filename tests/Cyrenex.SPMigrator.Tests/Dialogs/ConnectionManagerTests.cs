/*
 * Checks the site connection store. A connection saved by one ConnectionManager is expected to be
 * read back by a new manager over the same folder, a second save for the same site replaces the
 * first, and DeleteConnection reports whether it removed anything.
 */
using System;
using System.IO;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Connections;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>The connection dialogs save connections through the connection manager and the screens read them back.</summary>
    public class ConnectionManagerTests : IDisposable
    {
        private readonly string _store = Path.Combine(Path.GetTempPath(), "conn-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_store))
                Directory.Delete(_store, true);
        }

        [Fact]
        public void SavedConnectionIsReadBackByANewManager()
        {
            new ConnectionManager(_store).SaveConnection(new Connection { SiteName = "Team", SiteUrl = "http://127.0.0.1/sites/team" });

            var read = Assert.Single(new ConnectionManager(_store).GetAllConnection());
            Assert.Equal("Team", read.SiteName);
            Assert.Equal("http://127.0.0.1/sites/team", read.SiteUrl);
        }

        [Fact]
        public void SavingTheSameSiteAgainReplacesItAndDeleteRemovesIt()
        {
            var manager = new ConnectionManager(_store);
            manager.SaveConnection(new Connection { SiteName = "Old", SiteUrl = "http://127.0.0.1/sites/team" });
            // This URL differs from the first only in the case of its scheme and a trailing slash;
            // the Single check below expects both to count as the same site, with the later name
            // kept.
            manager.SaveConnection(new Connection { SiteName = "New", SiteUrl = "HTTP://127.0.0.1/sites/team/" });

            Assert.Equal("New", Assert.Single(manager.GetAllConnection()).SiteName);
            // Delete matches on SiteUrl alone, since the passed connection carries no name.
            Assert.True(manager.DeleteConnection(new Connection { SiteUrl = "http://127.0.0.1/sites/team" }));
            Assert.Empty(manager.GetAllConnection());
            // A second delete of the same URL is expected to return false because nothing matches
            // any more.
            Assert.False(manager.DeleteConnection(new Connection { SiteUrl = "http://127.0.0.1/sites/team" }));
        }
    }
}
