/*
 * Persists Microsoft 365 accounts in MicrosoftConnections.json through JsonStore. Save copies a
 * fixed set of fields into a fresh object before writing. Save and delete both match entries by
 * DisplayableId, ignoring case, so saving an account name again replaces its earlier entry.
 */
using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// Keeps the saved Microsoft 365 accounts as a JSON file in the program's local store. An
    /// account is known by its account name (DisplayableId), compared without case; the password
    /// is kept only in its encrypted form.
    /// </summary>
    public class MicrosoftConnectionManager : IMicrosoftConnectionManager
    {
        private readonly JsonStore<MicrosoftConnection> _store;

        public MicrosoftConnectionManager()
            : this(JsonStore<MicrosoftConnection>.DefaultFolder)
        {
        }

        public MicrosoftConnectionManager(string storeFolderPath)
        {
            _store = new JsonStore<MicrosoftConnection>(storeFolderPath, "MicrosoftConnections.json");
        }

        public List<MicrosoftConnection> GetAllMicrosoftConnection() => _store.ReadAll();

        public void SaveMicrosoftConnection(MicrosoftConnection microsoftConnection)
        {
            // DisplayableId is the match key, so a null connection or an empty account name is
            // rejected.
            if (string.IsNullOrEmpty(microsoftConnection?.DisplayableId))
                throw new ArgumentException("An account is saved with its account name.", nameof(microsoftConnection));
            // The Id is assigned on the caller's object before the copy is made, so the caller and
            // the stored copy carry the same Id.
            if (string.IsNullOrEmpty(microsoftConnection.Id))
                microsoftConnection.Id = Guid.NewGuid().ToString();

            // Only the properties set here are written. Any other state on the caller's object is
            // not kept in the file, and later reads will not return it.
            var saved = new MicrosoftConnection
            {
                Id = microsoftConnection.Id,
                DisplayableId = microsoftConnection.DisplayableId,
                DisplayName = microsoftConnection.DisplayName,
                UniqueId = microsoftConnection.UniqueId,
                TenantName = microsoftConnection.TenantName,
                TenantId = microsoftConnection.TenantId,
                EncryptedPassword = microsoftConnection.EncryptedPassword,
                Scopes = microsoftConnection.Scopes,
                Resource = microsoftConnection.Resource,
                AuthenticationType = microsoftConnection.AuthenticationType
            };
            _store.Update(items =>
            {
                int index = items.FindIndex(c => SameAccount(c, saved));
                if (index >= 0)
                    items[index] = saved;
                else
                    items.Add(saved);
                return true;
            });
        }

        public bool DeleteMicrosoftConnection(MicrosoftConnection microsoftConnection)
        {
            if (microsoftConnection == null)
                return false;
            // Every entry with the same account name is removed. When none matched, nothing is
            // written and false is returned.
            return _store.Update(items => items.RemoveAll(c => SameAccount(c, microsoftConnection)) > 0);
        }

        private static bool SameAccount(MicrosoftConnection a, MicrosoftConnection b) =>
            string.Equals(a.DisplayableId, b.DisplayableId, StringComparison.OrdinalIgnoreCase);
    }
}
