namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Options of a list copy: whether one list is copied, and under which title and URL.
    /// </summary>
    public class ListCopyOption
    {
        public bool IsSingleList { get; set; }
        public string Title { get; set; }
        public string ListUrl { get; set; }
        public AdvancedFilterType AdvancedFilterType { get; set; }
        /// <summary>Only items whose FilterByRangeType time stamp lies in the range are read.</summary>
        public bool IsFilterByRangeEnabled { get; set; }
        public TimeStamps FilterByRangeType { get; set; }
        public System.DateTime FilterRangeStartDate { get; set; }
        public System.DateTime FilterRangeEndDate { get; set; }
        public string CAMLQuery { get; set; }
        public bool CanIncludeMissingFolders { get; set; }
        public bool IsLimitEnabled { get; set; }
        public bool CanMigrateListAndLibraries { get; set; }
        /// <summary>A site collection is copied as a sub-site of the destination web rather than as a site collection.</summary>
        public bool IsCopyAsSubsite { get; set; }
        /// <summary>A OneDrive site may be copied as a sub-site of the destination web.</summary>
        public bool CanMigrateODBAsSubsite { get; set; }
        /// <summary>What of a list or site is copied beside its items (the settings step of the Teams wizards).</summary>
        public bool IsListContent { get; set; }
        /// <summary>Number of earlier versions copied with each item (0: the current version only).</summary>
        public int Versions { get; set; }
        public bool CanPreserveVersionNumbers { get; set; }
        public bool IsWorkflow { get; set; }
        public bool IsCustomPermissions { get; set; }
        public bool CanCopyViews { get; set; }
        public bool CanCopyForms { get; set; }
        public bool CanCopyColumnsAndContentTypes { get; set; }
        public bool IsActivateFeature { get; set; }
        public bool IsSiteNavigationAndQuickLaunch { get; set; }
        public bool IsSubsites { get; set; }
        public bool IsWebParts { get; set; }
        /// <summary>Where a list's dependencies (lookup lists, its web) are created, and the URL of a custom location.</summary>
        public DependencyCopyLocation DependencyCopyLocation { get; set; }
        public DependencyWebCopyLocation WebDependencyLocation { get; set; }
        public string CustomLocationUrl { get; set; }
        public bool IsTurboEnabled { get; set; }
        /// <summary>The team joined to a group site is migrated with it.</summary>
        public bool CanMigrateAssociatedTeam { get; set; }
    }
}
