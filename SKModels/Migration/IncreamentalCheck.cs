namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>The item filter of an incremental read: a date range on a time stamp, or a CAML query.</summary>
    public class IncreamentalCheck
    {
        public AdvancedFilterType AdvancedFilterType { get; set; }
        public bool IsFilterByRangeEnabled { get; set; }
        public TimeStamps FilterByRangeType { get; set; }
        public string FilterRangeStartDate { get; set; }
        public string FilterRangeEndDate { get; set; }
        public string CAMLQuery { get; set; }
        public bool CanIncludeMissingFolders { get; set; }
    }
}
