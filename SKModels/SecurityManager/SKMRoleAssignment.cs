using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// A permission given on a SharePoint object: the principal (user or group) and the permission
    /// levels it holds there.
    /// </summary>
    public class SKMRoleAssignment
    {
        /// <summary>Server-relative URL of the object with unique permissions.</summary>
        public string ObjectUrl { get; set; }
        public string PrincipalName { get; set; }
        public bool IsGroup { get; set; }
        public List<string> RoleDefinitions { get; set; } = new List<string>();
        /// <summary>The user or group the levels are given to.</summary>
        public SMPrincipal Member { get; set; }
        /// <summary>For a check of one user's permissions: the group through which the user has them (null when given directly).</summary>
        public SMPrincipal GroupUser { get; set; }
        /// <summary>The permission levels, comma separated.</summary>
        public string RoleDefs { get; set; }
        public string SiteUrl { get; set; }
        public string WebTitle { get; set; }
        public string ListTitle { get; set; }
        public string ListUrl { get; set; }
        public string ItemTitle { get; set; }
        public string ItemUrl { get; set; }
        /// <summary>Where the assignment is given: the object itself or a parent it inherits from.</summary>
        public string Scope { get; set; }
        public SharePointSiteObject SPSiteObject { get; set; }
        public bool HasUniqueRoleAssignments { get; set; }
    }
}
