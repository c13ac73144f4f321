/*
 * Lists the kinds of audit record that an AuditReportView row can carry in RecordType, each paired
 * with readable text through a Description attribute.
 */
using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Record type of a unified audit log entry.
    /// </summary>
    public enum AuditReportType
    {
        /// <summary>
        /// The members have no explicit values, so they number from 0 (SharePoint) to 7 (OneDrive)
        /// in the order declared. Inserting or reordering a member shifts the number of every
        /// member after it.
        /// </summary>
        [Description("SharePoint")]
        SharePoint,
        [Description("SharePoint file operation")]
        SharePointFileOperation,
        [Description("SharePoint sharing operation")]
        SharePointSharingOperation,
        [Description("SharePoint list operation")]
        SharePointListOperation,
        [Description("SharePoint list item operation")]
        SharePointListItemOperation,
        [Description("SharePoint content type operation")]
        SharePointContentTypeOperation,
        [Description("SharePoint field operation")]
        SharePointFieldOperation,
        [Description("OneDrive")]
        OneDrive
    }
}
