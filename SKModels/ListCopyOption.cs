namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Options of a list copy: whether one list is copied, and under which title and URL.
    /// </summary>
    public class ListCopyOption
    {
        public bool IsSingleList { get; set; }
        public string Title { get; set; }
        /// <summary>Title of the destination web the copy goes into (the copy options dialog shows it).</summary>
        public string DestinationWebTitle { get; set; }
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
        /// <summary>Customised list views and forms are copied (the Teams settings step).</summary>
        public bool IsCustomisedViewsAndForms { get; set; }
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
        /// <summary>A site copy: the copy's URL name (shown when ShowSourceWebUrlName), the managed path it is created under, and the error shown when the name is missing.</summary>
        public bool ShowSourceWebUrlName { get; set; }
        public string SourceWebUrlName { get; set; }
        public SiteCollectionPath SiteCollectionUrlPrefix { get; set; }
        /// <summary>Holds a System.Windows.Visibility; typed object so that the migrators can load this model where WPF has no runtime.</summary>
        public object UrlNameErrorVisibility { get; set; }
        /// <summary>A site copy: items keep their own permissions, and a OneDrive site's user profiles are created at the destination.</summary>
        public bool CanPreserveItemUniquePermissions { get; set; }
        public bool IsProfileContent { get; set; }
        /// <summary>The team joined to a group site is migrated with it.</summary>
        public bool CanMigrateAssociatedTeam { get; set; }
        /// <summary>The lists of a SharePoint to Teams job, each with its own name and target.</summary>
        public System.Collections.Generic.List<Teams.AdditionalListInfo> AdditionalListInfos { get; set; }
        /// <summary>A library migrated into a team is merged flat (its folders' files put in one level).</summary>
        public bool CanFlattenHierarchy { get; set; }
    }
}
