/*
 * Checks the Azure storage connection store kept in AzureConnections.json under a per-test temp
 * folder. Saving a new account is expected to keep a Slack access entry stored beside it, and an
 * account with no key is expected to be refused without being stored.
 */
using System;
using System.IO;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>The Azure connection dialog saves the storage account turbo runs stage through.</summary>
    public class AzureConnectionStoreTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder; the existence check lets Dispose run even when a
        /// test wrote nothing there.
        /// </summary>
        private readonly string _store = Path.Combine(Path.GetTempPath(), "azure-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_store))
                Directory.Delete(_store, true);
        }

        [Fact]
        public void ANewAccountReplacesTheOldOneAndKeepsTheSlackAccess()
        {
            var manager = new AzureConnectionManager(_store);
            manager.SaveConnection(new AzureConnection { AccountName = "old", AccountKey = "k1" });
            // Hand-edits the saved JSON array: trailing whitespace and the closing bracket are
            // cut, then a second object and a new bracket are added, so the next save must keep an
            // entry it did not write itself.
            File.WriteAllText(Path.Combine(_store, "AzureConnections.json"),
                File.ReadAllText(Path.Combine(_store, "AzureConnections.json")).TrimEnd().TrimEnd(']') + ",{\"SlackAccessKey\":\"s\"}]");

            manager.SaveConnection(new AzureConnection { AccountName = "new", AccountKey = "k2" });

            var reread = new AzureConnectionManager(_store);
            Assert.Equal("new", reread.GetConnection().AccountName);
            Assert.Equal("s", reread.GetSlackAccessConnection().SlackAccessKey);
        }

        [Fact]
        public void AnAccountWithoutKeyIsRefused()
        {
            // The missing AccountKey is expected to raise ArgumentException, and the fresh manager
            // on the next line expects nothing to have been stored.
            Assert.Throws<ArgumentException>(() => new AzureConnectionManager(_store).SaveConnection(new AzureConnection { AccountName = "a" }));
            Assert.Null(new AzureConnectionManager(_store).GetConnection());
        }
    }
}
