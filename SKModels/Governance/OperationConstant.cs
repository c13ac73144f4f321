/*
 * Groups AuditOperation values into named sets covering authoring, editing, reading, pages and
 * files, folders, lists, sites, sharing, permissions and site administration. Every property is an
 * expression-bodied getter, so each read builds and allocates a new list. The sets overlap on
 * purpose: SharingSet sits in both the sharing and grant sets, and SiteCollectionAdminAdded sits
 * in both the security and administration sets. One operation can therefore count toward more than
 * one report.
 */
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// The audit operations each governance activity report reads. Each list is a new list on
    /// every read, so a caller may change what it gets.
    /// </summary>
    public static class OperationConstant
    {
        /// <summary>Operations that make or change content (what an author does).</summary>
        public static List<AuditOperation> AuthorOperations => new List<AuditOperation>
        {
            AuditOperation.FileUploaded, AuditOperation.FolderCreated, AuditOperation.ListCreated, AuditOperation.ListItemCreated
        };

        /// <summary>Operations that edit existing content.</summary>
        public static List<AuditOperation> EditorOperations => new List<AuditOperation>
        {
            AuditOperation.FileModified, AuditOperation.FileRenamed, AuditOperation.FileMoved, AuditOperation.FileCheckedIn,
            AuditOperation.FileCheckedOut, AuditOperation.FolderModified, AuditOperation.FolderRenamed, AuditOperation.ListItemUpdated
        };

        /// <summary>Operations that only read content.</summary>
        public static List<AuditOperation> VisitorOperations => new List<AuditOperation>
        {
            AuditOperation.FileAccessed, AuditOperation.PageViewed, AuditOperation.FilePreviewed, AuditOperation.FileDownloaded
        };

        /// <summary>
        /// Covers both reading and writing. It holds all four VisitorOperations plus file uploads,
        /// edits, renames, moves, copies, deletes and restores. It leaves out check-in and
        /// check-out, which EditorOperations includes.
        /// </summary>
        public static List<AuditOperation> PageAndFileActivities => new List<AuditOperation>
        {
            AuditOperation.PageViewed, AuditOperation.FileAccessed, AuditOperation.FilePreviewed, AuditOperation.FileDownloaded,
            AuditOperation.FileUploaded, AuditOperation.FileModified, AuditOperation.FileRenamed, AuditOperation.FileMoved,
            AuditOperation.FileCopied, AuditOperation.FileDeleted, AuditOperation.FileRestored
        };

        /// <summary>
        /// Holds the folder lifecycle. FolderMoved and FolderDeleted appear only here, while
        /// creation and modification also sit in AuthorOperations and EditorOperations.
        /// </summary>
        public static List<AuditOperation> FolderOperations => new List<AuditOperation>
        {
            AuditOperation.FolderCreated, AuditOperation.FolderModified, AuditOperation.FolderRenamed, AuditOperation.FolderMoved, AuditOperation.FolderDeleted
        };

        /// <summary>
        /// Holds changes to items inside lists. Operations on the lists themselves are in
        /// ListCreateModifyDeleteOperations.
        /// </summary>
        public static List<AuditOperation> ListOperations => new List<AuditOperation>
        {
            AuditOperation.ListItemCreated, AuditOperation.ListItemUpdated, AuditOperation.ListItemDeleted
        };

        /// <summary>
        /// ListCreated is also in AuthorOperations.
        /// </summary>
        public static List<AuditOperation> ListCreateModifyDeleteOperations => new List<AuditOperation>
        {
            AuditOperation.ListCreated, AuditOperation.ListUpdated, AuditOperation.ListDeleted
        };

        /// <summary>
        /// SiteAdministrationActivities holds these three operations plus SiteCollectionAdminAdded.
        /// </summary>
        public static List<AuditOperation> CreatedModifiedDeletedSiteOperations => new List<AuditOperation>
        {
            AuditOperation.SiteCollectionCreated, AuditOperation.SiteModified, AuditOperation.SiteDeleted
        };

        /// <summary>Every sharing operation: invitations, revokes and sharing links.</summary>
        public static List<AuditOperation> ListOfSharingActivies => new List<AuditOperation>
        {
            AuditOperation.SharingSet, AuditOperation.SharingInvitationCreated, AuditOperation.SharingRevoked,
            AuditOperation.AnonymousLinkCreated, AuditOperation.AnonymousLinkUsed, AuditOperation.CompanyLinkCreated,
            AuditOperation.CompanyLinkUsed, AuditOperation.SecureLinkCreated, AuditOperation.SecureLinkUsed
        };

        /// <summary>
        /// Equals ListOfSharingActivies without SharingSet, SharingInvitationCreated and
        /// SharingRevoked.
        /// </summary>
        public static List<AuditOperation> ListOfSharingLinkActivities => new List<AuditOperation>
        {
            AuditOperation.AnonymousLinkCreated, AuditOperation.AnonymousLinkUsed, AuditOperation.CompanyLinkCreated,
            AuditOperation.CompanyLinkUsed, AuditOperation.SecureLinkCreated, AuditOperation.SecureLinkUsed
        };

        /// <summary>
        /// This set and the next two split the link activities by link kind, each pairing a created
        /// operation with a used one. Together the three sets add up exactly to
        /// ListOfSharingLinkActivities.
        /// </summary>
        public static List<AuditOperation> ListOfAnonymousSharingLinks => new List<AuditOperation> { AuditOperation.AnonymousLinkCreated, AuditOperation.AnonymousLinkUsed };

        public static List<AuditOperation> ListOfCompanySharingLinks => new List<AuditOperation> { AuditOperation.CompanyLinkCreated, AuditOperation.CompanyLinkUsed };

        public static List<AuditOperation> ListOfSpecificSharingLinks => new List<AuditOperation> { AuditOperation.SecureLinkCreated, AuditOperation.SecureLinkUsed };

        /// <summary>
        /// The grant and remove sets mirror each other: PermissionLevelAdded pairs with
        /// PermissionLevelRemoved, AddedToGroup with RemovedFromGroup, and SharingSet with
        /// SharingRevoked. A grant and its reversal therefore fall in opposite sets.
        /// </summary>
        public static List<AuditOperation> GrantPermissionOperations => new List<AuditOperation> { AuditOperation.PermissionLevelAdded, AuditOperation.AddedToGroup, AuditOperation.SharingSet };

        public static List<AuditOperation> ModifiedPermissionOperations => new List<AuditOperation> { AuditOperation.PermissionLevelModified };

        public static List<AuditOperation> RemovePermissionOperations => new List<AuditOperation> { AuditOperation.PermissionLevelRemoved, AuditOperation.RemovedFromGroup, AuditOperation.SharingRevoked };

        /// <summary>
        /// Both operations are also in SecurityOperations. That set, however, leaves out the
        /// SharingSet and SharingRevoked that the grant and remove sets include.
        /// </summary>
        public static List<AuditOperation> InheritanceOperations => new List<AuditOperation> { AuditOperation.SharingInheritanceBroken, AuditOperation.SharingInheritanceReset };

        /// <summary>Permission and inheritance changes.</summary>
        public static List<AuditOperation> SecurityOperations => new List<AuditOperation>
        {
            AuditOperation.PermissionLevelAdded, AuditOperation.PermissionLevelModified, AuditOperation.PermissionLevelRemoved,
            AuditOperation.AddedToGroup, AuditOperation.RemovedFromGroup, AuditOperation.SharingInheritanceBroken,
            AuditOperation.SharingInheritanceReset, AuditOperation.SiteCollectionAdminAdded
        };

        /// <summary>
        /// Shares SiteCollectionAdminAdded with SecurityOperations and its other three members with
        /// CreatedModifiedDeletedSiteOperations.
        /// </summary>
        public static List<AuditOperation> SiteAdministrationActivities => new List<AuditOperation>
        {
            AuditOperation.SiteCollectionAdminAdded, AuditOperation.SiteCollectionCreated, AuditOperation.SiteModified, AuditOperation.SiteDeleted
        };
    }
}
