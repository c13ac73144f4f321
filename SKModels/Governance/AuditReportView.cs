using System;
using System.ComponentModel;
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
        [Description("Id")]
        public string Id { get; set; }
        [Description("Activity Date")]
        public DateTime CreationTime { get; set; }
        public DateTime CreationTimeLocal => CreationTime.ToLocalTime();
        [Description("Activity")]
        public AuditOperation Operation { get; set; }
        [Description("Record type")]
        public AuditReportType RecordType { get; set; }
        [Description("User Id")]
        public string UserId { get; set; }
        [Description("User Name")]
        public string UserName { get; set; }
        [Description("User Email")]
        public string UserEmail { get; set; }
        [Description("Is External User")]
        public bool IsExternalUser { get; set; }
        public string ExternalOrInternalUser => IsExternalUser ? "External" : "Internal";
        [Description("IP Address")]
        public string IPAddress { get; set; }
        [Description("User agent")]
        public string UserAgent { get; set; }
        /// <summary>What the activity was on (a file, folder, list item ...).</summary>
        [Description("Activity On")]
        public string SPItemType { get; set; }
        [Description("Activity Path")]
        public string ObjectId { get; set; }
        [Description("Site")]
        public string Site { get; set; }
        [Description("Site Url")]
        public string SiteUrl { get; set; }
        [Description("Site Collection Url")]
        public string SiteCollectionUrl { get; set; }
        [Description("Site Name")]
        public string SiteTitle { get; set; }
        /// <summary>The site's (root web's) template, e.g. "STS#3".</summary>
        [Description("Template")]
        public string Template { get; set; }
        [Description("Web Id")]
        public string WebId { get; set; }
        [Description("Web Title")]
        public string WebTitle { get; set; }
        [Description("List Title")]
        public string ListTitle { get; set; }
        [Description("List Url")]
        public string ListUrl { get; set; }
        [Description("List Item Title")]
        public string ListItemTitle { get; set; }
        [Description("Source File Name")]
        public string SourceFileName { get; set; }
        [Description("Source File Extension")]
        public string SourceFileExtension { get; set; }
        [Description("Source Relative Url")]
        public string SourceRelativeUrl { get; set; }
        [Description("Destination File Name")]
        public string DestinationFileName { get; set; }
        [Description("Destination File Extension")]
        public string DestinationFileExtension { get; set; }
        [Description("Destination Relative Url")]
        public string DestinationRelativeUrl { get; set; }
        [Description("Target User/Group Type")]
        public string TargetUserOrGroupType { get; set; }
        [Description("Target User/Group Name")]
        public string TargetUserOrGroupName { get; set; }
        [Description("Unique Sharing Id")]
        public string UniqueSharingId { get; set; }
        [Description("Modified Properties")]
        public string ModifiedProperties { get; set; }
        [Description("Details")]
        public string Details { get; set; }
        [Description("Event Data")]
        public XmlDocument EventData { get; set; }
        [Description("Version")]
        public int Version { get; set; }
        /// <summary>The value the report groups its rows by (AuditFilter.GroupByName's column).</summary>
        public string GroupByValue { get; set; }
        /// <summary>The acting user's department (the audit log holds none: empty).</summary>
        public string Department { get; set; }
    }
}
