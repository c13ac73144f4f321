/*
 * Stores SharePoint connections in one locked list, keyed by site URL. Saving marks the connection
 * as not new, assigns a GUID id if it has none, and replaces or appends it by URL. Deleting
 * removes every matching entry, and reads hand out a new list of the same objects.
 */
using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// Keeps the unsaved SharePoint connections in memory for the program's run (one instance for
    /// the program). A connection is known by its site URL, compared without case or trailing '/'.
    /// </summary>
    public class TemporaryConnectionManager : ITemporaryConnectionManager
    {
        private readonly List<Connection> _connections = new List<Connection>();

        public List<Connection> GetAllConnection()
        {
            lock (_connections)
                return new List<Connection>(_connections);
        }

        public void SaveConnection(Connection connection)
        {
            if (string.IsNullOrEmpty(connection?.SiteUrl))
                throw new ArgumentException("A connection is kept with its site URL.", nameof(connection));

            // IsNew is cleared even when the connection replaces an existing entry.
            connection.IsNew = false;
            if (string.IsNullOrEmpty(connection.Id))
                connection.Id = Guid.NewGuid().ToString();
            lock (_connections)
            {
                int index = _connections.FindIndex(c => SameSite(c.SiteUrl, connection.SiteUrl));
                if (index >= 0)
                    _connections[index] = connection;
                else
                    _connections.Add(connection);
            }
        }

        public bool DeleteConnection(string siteUrl)
        {
            if (string.IsNullOrEmpty(siteUrl))
                return false;
            // RemoveAll clears any duplicates too, so the result is true when at least one entry
            // went.
            lock (_connections)
                return _connections.RemoveAll(c => SameSite(c.SiteUrl, siteUrl)) > 0;
        }

        private static bool SameSite(string a, string b) =>
            string.Equals(a?.TrimEnd('/'), b?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
    }
}
