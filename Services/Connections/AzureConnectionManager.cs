using System.Linq;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// Reads the saved Azure connections from a JSON file in the program's local store: the
    /// storage account (one with an account name and key) and the Slack access (one with a
    /// SlackAccessKey). A missing file holds none.
    /// </summary>
    public class AzureConnectionManager : IAzureConnectionManager
    {
        private readonly JsonStore<AzureConnection> _store;

        public AzureConnectionManager()
            : this(JsonStore<AzureConnection>.DefaultFolder)
        {
        }

        public AzureConnectionManager(string storeFolderPath)
        {
            _store = new JsonStore<AzureConnection>(storeFolderPath, "AzureConnections.json");
        }

        public AzureConnection GetConnection() =>
            _store.ReadAll().FirstOrDefault(c => !string.IsNullOrEmpty(c.AccountName) && !string.IsNullOrEmpty(c.AccountKey));

        public AzureConnection GetSlackAccessConnection() =>
            _store.ReadAll().FirstOrDefault(c => !string.IsNullOrEmpty(c.SlackAccessKey));

        /// <summary>The storage account replaces the one saved before; the Slack access entries stay.</summary>
        public void SaveConnection(AzureConnection connection)
        {
            if (string.IsNullOrEmpty(connection?.AccountName) || string.IsNullOrEmpty(connection.AccountKey))
                throw new System.ArgumentException("An Azure storage connection is saved with its account name and key.", nameof(connection));
            _store.Update(items =>
            {
                items.RemoveAll(c => string.IsNullOrEmpty(c.SlackAccessKey));
                items.Insert(0, connection);
                return true;
            });
        }
    }
}
