using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// Keeps the unsaved Microsoft 365 sign-ins in memory for the program's run (one instance for
    /// the program). A sign-in is known by its account name (DisplayableId), compared without case.
    /// </summary>
    public class TemporaryMicrosoftConnectionManager : ITemporaryMicrosoftConnectionManager
    {
        private readonly List<MicrosoftConnection> _connections = new List<MicrosoftConnection>();

        public List<MicrosoftConnection> GetAllMicrosoftConnections()
        {
            lock (_connections)
                return new List<MicrosoftConnection>(_connections);
        }

        public void SaveMicrosoftConnection(MicrosoftConnection microsoftConnection)
        {
            if (string.IsNullOrEmpty(microsoftConnection?.DisplayableId))
                throw new ArgumentException("A sign-in is kept with its account name.", nameof(microsoftConnection));
            if (string.IsNullOrEmpty(microsoftConnection.Id))
                microsoftConnection.Id = Guid.NewGuid().ToString();
            lock (_connections)
            {
                int index = _connections.FindIndex(c => string.Equals(c.DisplayableId, microsoftConnection.DisplayableId, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                    _connections[index] = microsoftConnection;
                else
                    _connections.Add(microsoftConnection);
            }
        }
    }
}
