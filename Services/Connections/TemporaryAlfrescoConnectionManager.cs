/*
 * Holds Alfresco connections in one locked in-memory list, keyed by repository URL. Saving rejects
 * a connection without a URL, gives it a new GUID id when it has none, then replaces the entry for
 * the same site or appends it. Reads return a new list of the same objects, so callers can
 * enumerate it while others save.
 */
using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Alfresco;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>Keeps the unsaved Alfresco connections in memory for the program's run (one instance for the program).</summary>
    public class TemporaryAlfrescoConnectionManager : ITemporaryAlfrescoConnectionManager
    {
        private readonly List<AlfrescoConnection> _connections = new List<AlfrescoConnection>();

        public List<AlfrescoConnection> GetAllAlfrescoConnections()
        {
            lock (_connections)
                return new List<AlfrescoConnection>(_connections);
        }

        public void SaveAlfrescoConnection(AlfrescoConnection connection)
        {
            if (string.IsNullOrEmpty(connection?.SiteUrl))
                throw new ArgumentException("A connection is kept with its repository URL.", nameof(connection));
            if (string.IsNullOrEmpty(connection.Id))
                connection.Id = Guid.NewGuid().ToString();
            lock (_connections)
            {
                // A matching entry is overwritten in place and keeps its position, and only the
                // first match is replaced.
                int index = _connections.FindIndex(c => AlfrescoConnectionManager.SameSite(c.SiteUrl, connection.SiteUrl));
                if (index >= 0)
                    _connections[index] = connection;
                else
                    _connections.Add(connection);
            }
        }
    }
}
