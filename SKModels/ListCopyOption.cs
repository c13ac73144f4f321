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
    }
}
