/*
 * Checks that a connection saved to a folder comes back from a fresh store on that folder as a
 * stored entry, unlike a blank new connection. It also checks that the in-memory store of the run
 * returns lists that callers can change without changing the store. Each test instance gets its
 * own temporary folder, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Connections;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Connections
{
    /// <summary>The connection pickers list the unsaved connections of the run beside the saved ones.</summary>
    public class ConnectionStoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder name and
        /// sees nothing left from an earlier run.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cx-connections-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void SavedAndTemporaryConnectionsAreListedAsRealEntriesNotTheBlankOne()
        {
            var saved = new ConnectionManager(_folder);
            saved.SaveConnection(new Connection { SiteName = "Intranet", SiteUrl = "http://127.0.0.1:7701/sites/intranet" });
            var temporary = new TemporaryConnectionManager();
            temporary.SaveConnection(new Connection { SiteName = "HR", SiteUrl = "http://127.0.0.1:7701/sites/hr" });

            // A second manager on the same folder reads what the first one wrote, so this entry
            // comes from the folder and not from memory.
            var fromStore = new ConnectionManager(_folder).GetAllConnection().Single();
            Assert.False(fromStore.IsNew);
            Assert.False(string.IsNullOrEmpty(fromStore.Id));
            Assert.True(new Connection().IsNew);

            // The picker inserts its blank entry into the list it gets: the store keeps its own.
            temporary.GetAllConnection().Insert(0, new Connection());
            Assert.Equal("HR", temporary.GetAllConnection().Single().SiteName);

            // The delete is expected to match even though the case differs and the URL has a
            // trailing slash.
            Assert.True(temporary.DeleteConnection("HTTP://127.0.0.1:7701/sites/HR/"));
            Assert.Empty(temporary.GetAllConnection());
        }
    }
}
