namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Where permissions of their own are given, as the permission usage report shows it: a web
    /// (ListTitle empty) or a list, with the number of its objects that have unique permissions.
    /// </summary>
    public class ResourcePermissionUsage
    {
        public string SiteTitle { get; set; }
        public string SiteUrl { get; set; }
        public string WebTitle { get; set; }
        public string WebUrl { get; set; }
        public string ListTitle { get; set; }
        public string ListUrl { get; set; }
        public int UniquePermissionsCount { get; set; }
        /// <summary>The web (SPWebProperties) or list (SPListProperties) the row counts.</summary>
        public SecurityManager.SMResource Resource { get; set; }
        /// <summary>Role assignments given to users directly, and those given to groups.</summary>
        public int DirectPermission { get; set; }
        public int PermissionThroughGroups { get; set; }
        /// <summary>The web's libraries and lists that break inheritance.</summary>
        public int UniquePermissionLibraries { get; set; }
        public int UniquePermissionLists { get; set; }
    }
}
