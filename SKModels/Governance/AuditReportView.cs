using System;
using System.Xml;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// One row of a governance audit report: who (UserName, UserEmail, IsExternalUser) did what
    /// (Operation, RecordType) to which item (site, web, list, item and file names) and when; the
    /// audit grids group and search their rows by these columns.
    /// </summary>
    public class AuditReportView
    {
        public string Id { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime CreationTimeLocal => CreationTime.ToLocalTime();
        public AuditOperation Operation { get; set; }
        public AuditReportType RecordType { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public bool IsExternalUser { get; set; }
        public string ExternalOrInternalUser => IsExternalUser ? "External" : "Internal";
        public string IPAddress { get; set; }
        public string UserAgent { get; set; }
        /// <summary>What the activity was on (a file, folder, list item ...).</summary>
        public string SPItemType { get; set; }
        public string ObjectId { get; set; }
        public string Site { get; set; }
        public string SiteUrl { get; set; }
        public string SiteCollectionUrl { get; set; }
        public string SiteTitle { get; set; }
        public string WebId { get; set; }
        public string WebTitle { get; set; }
        public string ListTitle { get; set; }
        public string ListUrl { get; set; }
        public string ListItemTitle { get; set; }
        public string SourceFileName { get; set; }
        public string SourceFileExtension { get; set; }
        public string SourceRelativeUrl { get; set; }
        public string DestinationFileName { get; set; }
        public string DestinationFileExtension { get; set; }
        public string DestinationRelativeUrl { get; set; }
        public string TargetUserOrGroupType { get; set; }
        public string TargetUserOrGroupName { get; set; }
        public string UniqueSharingId { get; set; }
        public string ModifiedProperties { get; set; }
        public string Details { get; set; }
        public XmlDocument EventData { get; set; }
        public int Version { get; set; }
        /// <summary>The value the report groups its rows by (AuditFilter.GroupByName's column).</summary>
        public string GroupByValue { get; set; }
    }
}
