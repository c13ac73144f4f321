using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// The run's user, group and permission level mappings as the site-object copies read them,
    /// and the lookups of the source's users, groups and levels they copy.
    /// </summary>
    internal static class SKSiteObjectMappings
    {
        /// <summary>
        /// The destination account for a source user or group: the mapping whose source names it
        /// (by login name or name, any case) when that mapping has a destination, else its own
        /// login name (or name).
        /// </summary>
        public static string MapPrincipal(List<SKPeopleOrGroupInfo> mappings, string loginName, string name)
        {
            var mapping = (mappings ?? new List<SKPeopleOrGroupInfo>()).FirstOrDefault(m => !string.IsNullOrWhiteSpace(m.MappedDestUserOrGroup)
                && (Same(m.MappedSourceUserOrGroup, loginName) || Same(m.MappedSourceUserOrGroup, name)));
            return mapping?.MappedDestUserOrGroup.Trim() ?? (string.IsNullOrEmpty(loginName) ? name : loginName);
        }

        /// <summary>
        /// The destination name of a permission level: its own mapped level, else the run's mapping
        /// for its name, else its name.
        /// </summary>
        public static string MapPermissionLevel(List<SKPermission> mappings, SKPermission permission)
        {
            if (!string.IsNullOrWhiteSpace(permission.MappedPermissionLevel))
                return permission.MappedPermissionLevel.Trim();
            var mapping = (mappings ?? new List<SKPermission>()).FirstOrDefault(m => Same(m.Name, permission.Name) && !string.IsNullOrWhiteSpace(m.MappedPermissionLevel));
            return mapping?.MappedPermissionLevel.Trim() ?? permission.Name;
        }

        /// <summary>The source's user or group the explorer row names (by login name, id, then name); null when it is gone.</summary>
        public static SPPrincipal FindSource(SharePointServer server, SKPeopleOrGroupInfo row, bool isGroup)
        {
            lock (server.SyncRoot)
            {
                return server.Principals.FirstOrDefault(p => p.IsGroup == isGroup && !string.IsNullOrEmpty(row.LoginName) && Same(p.LoginName, row.LoginName))
                       ?? server.Principals.FirstOrDefault(p => p.IsGroup == isGroup && row.ID > 0 && p.Id == row.ID)
                       ?? server.Principals.FirstOrDefault(p => p.IsGroup == isGroup && !string.IsNullOrEmpty(row.Name) && Same(p.Title, row.Name));
            }
        }

        /// <summary>The web's permission level of that name as the web spells it; null when it has none.</summary>
        public static string FindLevel(SPWeb web, string name)
        {
            lock (web.Server.SyncRoot)
                return web.RoleDefinitions.FirstOrDefault(r => Same(r, name));
        }

        private static bool Same(string a, string b)
        {
            return !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b) && a.Trim().Equals(b.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
