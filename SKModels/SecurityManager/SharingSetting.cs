using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// What a grant may give on one site: its SharePoint groups (to add people to) and its
    /// permission levels (to give people directly), with the site's sharing rules.
    /// </summary>
    public class SharingSetting
    {
        public string SiteUrl { get; set; }

        /// <summary>The site's groups, as levels whose ID is "group:" and the group's id.</summary>
        public List<SMPermissionLevel> GroupPermissions { get; set; } = new List<SMPermissionLevel>();

        /// <summary>The site's permission levels, whose ID is "role:" and the level's name.</summary>
        public List<SMPermissionLevel> PermissionLevelPermissions { get; set; } = new List<SMPermissionLevel>();

        /// <summary>The current user may choose what people get (not only the default).</summary>
        public bool PermissionsVisible { get; set; }

        /// <summary>The site collection lets people outside the organisation be invited by e-mail.</summary>
        public bool AllowEmailAddresses { get; set; }

        /// <summary>The current user may share the site (owners always, members when the site lets them).</summary>
        public bool CanShare { get; set; }

        /// <summary>The name of the site's members group, the choice a grant starts from.</summary>
        public string DefaultGroupName { get; set; }

        /// <summary>
        /// What a grant gives when nothing else is chosen: the site's members group, else the
        /// site's default level; null when the site has neither.
        /// </summary>
        public SMPermissionLevel GetSelectedPermissions()
        {
            return GroupPermissions?.FirstOrDefault(g => !string.IsNullOrEmpty(DefaultGroupName) && g.Name == DefaultGroupName)
                   ?? PermissionLevelPermissions?.FirstOrDefault(p => p.IsDefaultPermission);
        }
    }
}
