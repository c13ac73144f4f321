namespace Cyrenex.SPMigrator.SKModels.MessageType
{
    /// <summary>
    /// Options of an import: name and URL rules of the destination.
    /// </summary>
    public class ImportCopyOptionsMessage
    {
        /// <summary>The screen the options dialog answers.</summary>
        public System.Guid ViewModelId { get; set; }
        /// <summary>Office and PDF files' document properties are read as source columns.</summary>
        public bool CanExtractOfficeProperties { get; set; }
        /// <summary>Whether characters SharePoint refuses are replaced (with ReplaceWith).</summary>
        public bool CanAllowSpecialChars { get; set; }
        public string ReplaceWith { get; set; }
        /// <summary>Whether destination URLs are kept within the URL length limit.</summary>
        public bool IsLimitto256 { get; set; }
        public SharePointVersion SPVersion { get; set; }
        /// <summary>Only items whose date (FilterByRangeType: created or modified) lies in the range, as text, are taken.</summary>
        public bool IsFilterByRangeEnabled { get; set; }
        public TimeStamps FilterByRangeType { get; set; }
        public string FilterRangeStartDate { get; set; }
        public string FilterRangeEndDate { get; set; }
        /// <summary>Whether list items' attachments are imported with them (the Alfresco data list copy offers it).</summary>
        public bool CanImportAttachments { get; set; }
    }
}
