using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// One audit entry as a SharePoint farm's audit log reports it: who did what (Operation, the
    /// raw event text) to which item and when; the online audit report row (AuditDetailedOnlineReport)
    /// is made from it.
    /// </summary>
    public class AuditDetailedReport
    {
        public string Id { get; set; }
        public DateTime CreationTime { get; set; }
        public string Operation { get; set; }
        public string UserKey { get; set; }
        public string ItemName { get; set; }
        public string ItemType { get; set; }
        public string ObjectId { get; set; }
        public string SiteUrl { get; set; }
    }
}
