using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Slack;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// Keeps the saved Slack connections (workspace, signed-in user and token) as a JSON file in
    /// the program's local store. A connection is known by its Id, compared without case; one
    /// saved without an Id gets a new one.
    /// </summary>
    public class SlackConnectionManager : ISlackConnectionManager
    {
        private readonly JsonStore<SlackConnection> _store;

        public SlackConnectionManager()
            : this(JsonStore<SlackConnection>.DefaultFolder)
        {
        }

        public SlackConnectionManager(string storeFolderPath)
        {
            _store = new JsonStore<SlackConnection>(storeFolderPath, "SlackConnections.json");
        }

        public List<SlackConnection> GetAllSlackConnections() => _store.ReadAll();

        public void SaveSlackConnection(SlackConnection slackConnection)
        {
            if (slackConnection == null)
                throw new ArgumentNullException(nameof(slackConnection));
            if (string.IsNullOrEmpty(slackConnection.Id))
                slackConnection.Id = Guid.NewGuid().ToString();
            _store.Update(items =>
            {
                int index = items.FindIndex(c => SameId(c, slackConnection));
                if (index >= 0)
                    items[index] = slackConnection;
                else
                    items.Add(slackConnection);
                return true;
            });
        }

        public bool DeleteSlackConnection(SlackConnection slackConnection)
        {
            if (string.IsNullOrEmpty(slackConnection?.Id))
                return false;
            return _store.Update(items => items.RemoveAll(c => SameId(c, slackConnection)) > 0);
        }

        private static bool SameId(SlackConnection a, SlackConnection b) => string.Equals(a.Id, b.Id, StringComparison.OrdinalIgnoreCase);
    }
}
