/*
 * Persists SharePoint connections in Connections.json with its own read and write code rather than
 * JsonStore. Every public call takes this instance's lock. Saves and deletes read the full list,
 * change it and write it all back inside that lock, so two calls on one instance cannot interleave
 * and lose each other's changes. Entries are matched by site URL, ignoring case and trailing
 * slashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrenex.SPMigrator.Helper.Common;
using Newtonsoft.Json;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// Keeps the saved SharePoint connections as a JSON file in the program's local store
    /// (AppData\Cyrenex, beside the notification history). A connection is known by its site URL,
    /// compared without case; a missing file holds no connections.
    /// </summary>
    public class ConnectionManager : IConnectionManager
    {
        private const string ConnectionsFileName = "Connections.json";

        private readonly string _connectionsFilePath;
        /// <summary>
        /// This lock is per instance. It orders only the calls made through this object, not calls
        /// through a second ConnectionManager on the same file.
        /// </summary>
        private readonly object _storeLock = new object();

        public ConnectionManager()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrenex"))
        {
        }

        public ConnectionManager(string storeFolderPath)
        {
            _connectionsFilePath = Path.Combine(storeFolderPath, ConnectionsFileName);
        }

        public List<Connection> GetAllConnection()
        {
            lock (_storeLock)
                return Read();
        }

        public void SaveConnection(Connection connection)
        {
            if (string.IsNullOrEmpty(connection?.SiteUrl))
                throw new ArgumentException("A connection is saved with its site URL.", nameof(connection));

            // The new Id is set on the caller's object, so the caller holds the same Id that gets
            // written.
            if (string.IsNullOrEmpty(connection.Id))
                connection.Id = Guid.NewGuid().ToString();

            lock (_storeLock)
            {
                var connections = Read();
                // Only the first match is replaced, and the new object takes its place whole, Id
                // included.
                int index = connections.FindIndex(c => SameSite(c, connection));
                if (index >= 0)
                    connections[index] = connection;
                else
                    connections.Add(connection);
                Write(connections);
            }
        }

        public bool DeleteConnection(Connection connection)
        {
            if (connection == null)
                return false;

            lock (_storeLock)
            {
                var connections = Read();
                // When nothing matched, the method returns without writing, so the file stays as
                // it was.
                if (connections.RemoveAll(c => SameSite(c, connection)) == 0)
                    return false;
                Write(connections);
                return true;
            }
        }

        private static bool SameSite(Connection a, Connection b) =>
            string.Equals(a.SiteUrl?.TrimEnd('/'), b.SiteUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);

        private List<Connection> Read()
        {
            if (!File.Exists(_connectionsFilePath))
                return new List<Connection>();
            // A file holding the JSON literal null deserializes to null, which becomes an empty
            // list here.
            return JsonConvert.DeserializeObject<List<Connection>>(File.ReadAllText(_connectionsFilePath)) ?? new List<Connection>();
        }

        private void Write(List<Connection> connections)
        {
            // The store folder may not exist on the first save; CreateDirectory does nothing when
            // it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(_connectionsFilePath));
            File.WriteAllText(_connectionsFilePath, JsonConvert.SerializeObject(connections, Formatting.Indented));
        }
    }
}
