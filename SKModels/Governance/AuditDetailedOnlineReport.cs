/*
 * Holds one audit record as settable properties with no logic of its own. Every field is text
 * except CreationTime (a DateTime) and ResultStatus (a bool), so only the creation time compares
 * and sorts by date rather than as a string.
 */
using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// One record of the Microsoft 365 unified audit log for SharePoint (the online audit report):
    /// who did what (Operation) to which object, when, from where, with the event's sharing and
    /// file-move details.
    /// </summary>
    public class AuditDetailedOnlineReport
    {
        public DateTime CreationTime { get; set; }
        public string Id { get; set; }
        public string Operation { get; set; }
        public string OrganizationId { get; set; }
        public string RecordType { get; set; }
        public string UserKey { get; set; }
        public string UserType { get; set; }
        public string UserTypeName { get; set; }
        public string Version { get; set; }
        public string Workload { get; set; }
        public string ClientIP { get; set; }
        public string ObjectId { get; set; }
        public string SiteUrl { get; set; }
        public string TargetExtUserName { get; set; }
        public string TargetUserOrGroupName { get; set; }
        public string UserSharedWith { get; set; }
        public string UniqueSharingId { get; set; }
        public string CorrelationId { get; set; }
        public string EventSource { get; set; }
        public string ItemName { get; set; }
        public string ItemType { get; set; }
        public string Site { get; set; }
        public string UserAgent { get; set; }
        public string WebId { get; set; }
        public string ListId { get; set; }
        public string ListItemUniqueId { get; set; }
        public string ListName { get; set; }
        public string SourceFileExtension { get; set; }
        public string DestinationFileExtension { get; set; }
        public string SourceFileName { get; set; }
        public string DestinationFileName { get; set; }
        public string SourceRelativeUrl { get; set; }
        public string DestinationRelativeUrl { get; set; }
        /// <summary>
        /// EventData and Detail are free text that nothing here parses, so any structure inside
        /// them is left to whoever reads the row.
        /// </summary>
        public string EventData { get; set; }
        public string Detail { get; set; }
        /// <summary>
        /// As a bool this defaults to false, so a record whose status was never set reads the same
        /// as a failed one.
        /// </summary>
        public bool ResultStatus { get; set; }
    }
}
