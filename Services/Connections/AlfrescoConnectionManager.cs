/*
 * Persists Alfresco connections in AlfrescoConnections.json through JsonStore. Each save or delete
 * reads the whole list, changes it under the store's lock and writes it back. Entries are matched
 * by repository URL through SameSite, so saving a known repository again replaces its entry
 * instead of adding one.
 */
using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Alfresco;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// Keeps the saved Alfresco connections as a JSON file in the program's local store. A
    /// connection is known by its repository URL, compared without case or trailing '/'.
    /// </summary>
    public class AlfrescoConnectionManager : IAlfrescoConnectionManager
    {
        private readonly JsonStore<AlfrescoConnection> _store;

        public AlfrescoConnectionManager()
            : this(JsonStore<AlfrescoConnection>.DefaultFolder)
        {
        }

        public AlfrescoConnectionManager(string storeFolderPath)
        {
            _store = new JsonStore<AlfrescoConnection>(storeFolderPath, "AlfrescoConnections.json");
        }

        public List<AlfrescoConnection> GetAllAlfrescoConnections() => _store.ReadAll();

        public void SaveAlfrescoConnection(AlfrescoConnection connection)
        {
            // SiteUrl is the key for both replace and delete, so a null connection or an empty URL
            // is refused before the store is touched.
            if (string.IsNullOrEmpty(connection?.SiteUrl))
                throw new ArgumentException("A connection is saved with its repository URL.", nameof(connection));
            if (string.IsNullOrEmpty(connection.Id))
                connection.Id = Guid.NewGuid().ToString();
            _store.Update(items =>
            {
                // The matched entry is replaced whole, Id included, so the stored Id becomes the
                // new object's Id, not the earlier one.
                int index = items.FindIndex(c => SameSite(c.SiteUrl, connection.SiteUrl));
                if (index >= 0)
                    items[index] = connection;
                else
                    items.Add(connection);
                return true;
            });
        }

        public bool DeleteAlfrescoConnection(AlfrescoConnection connection)
        {
            if (connection == null)
                return false;
            // RemoveAll drops every entry for that repository. When none matched, the lambda
            // returns false and JsonStore leaves the file unwritten.
            return _store.Update(items => items.RemoveAll(c => SameSite(c.SiteUrl, connection.SiteUrl)) > 0);
        }

        internal static bool SameSite(string a, string b) =>
            string.Equals(a?.TrimEnd('/'), b?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
    }
}
