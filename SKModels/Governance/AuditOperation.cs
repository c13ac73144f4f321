/*
 * Lists the audit operations a report can count or filter on, each tied through a
 * DescriptionAttribute to the text a user sees. That text comes from the attribute, not the member
 * name, so renaming a member leaves its displayed text unchanged. The members take numbers in
 * declaration order from None at 0, so FileAccessed is 2 and FileModified is 7. Inserting a member
 * mid-list shifts every later number, and anything holding these as numbers would then read a
 * different operation.
 */
using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// An Office 365 unified audit log operation on SharePoint content; the description is the
    /// text shown for it. None and EmptyItem stand for "no operation" (EmptyItem is the blank
    /// entry of a picker).
    /// </summary>
    public enum AuditOperation
    {
        /// <summary>
        /// None is 0, the value of default(AuditOperation), so an operation never assigned reads as
        /// None.
        /// </summary>
        [Description("None")]
        None,
        /// <summary>
        /// The empty description makes a picker that shows descriptions show a blank line here; its
        /// value is 1, apart from None.
        /// </summary>
        [Description("")]
        EmptyItem,
        /// <summary>
        /// File operations follow, then folder, list and list item, sharing, link, permission,
        /// group and site operations, each kept in one block.
        /// </summary>
        [Description("Accessed file")]
        FileAccessed,
        [Description("Viewed page")]
        PageViewed,
        [Description("Previewed file")]
        FilePreviewed,
        [Description("Downloaded file")]
        FileDownloaded,
        [Description("Uploaded file")]
        FileUploaded,
        [Description("Modified file")]
        FileModified,
        [Description("Renamed file")]
        FileRenamed,
        [Description("Moved file")]
        FileMoved,
        [Description("Copied file")]
        FileCopied,
        [Description("Deleted file")]
        FileDeleted,
        [Description("Restored file")]
        FileRestored,
        [Description("Checked in file")]
        FileCheckedIn,
        [Description("Checked out file")]
        FileCheckedOut,
        [Description("Created folder")]
        FolderCreated,
        [Description("Modified folder")]
        FolderModified,
        [Description("Renamed folder")]
        FolderRenamed,
        [Description("Moved folder")]
        FolderMoved,
        [Description("Deleted folder")]
        FolderDeleted,
        [Description("Created list")]
        ListCreated,
        [Description("Updated list")]
        ListUpdated,
        [Description("Deleted list")]
        ListDeleted,
        [Description("Created list item")]
        ListItemCreated,
        [Description("Updated list item")]
        ListItemUpdated,
        [Description("Deleted list item")]
        ListItemDeleted,
        [Description("Shared file, folder, or site")]
        SharingSet,
        [Description("Created sharing invitation")]
        SharingInvitationCreated,
        [Description("Unshared file, folder, or site")]
        SharingRevoked,
        /// <summary>
        /// Three link kinds, each with a created and a used operation: the description's anyone,
        /// company shareable and specific-people links are the Anonymous, Company and Secure
        /// members.
        /// </summary>
        [Description("Created an anyone link")]
        AnonymousLinkCreated,
        [Description("Used an anyone link")]
        AnonymousLinkUsed,
        [Description("Created a company shareable link")]
        CompanyLinkCreated,
        [Description("Used a company shareable link")]
        CompanyLinkUsed,
        [Description("Created a link to specific people")]
        SecureLinkCreated,
        [Description("Used a link to specific people")]
        SecureLinkUsed,
        [Description("Added permission level to site collection")]
        PermissionLevelAdded,
        [Description("Modified permission level on a site collection")]
        PermissionLevelModified,
        [Description("Removed permission level from site collection")]
        PermissionLevelRemoved,
        [Description("Added user or group to SharePoint group")]
        AddedToGroup,
        [Description("Removed user or group from SharePoint group")]
        RemovedFromGroup,
        [Description("Stopped sharing inheritance")]
        SharingInheritanceBroken,
        [Description("Restored sharing inheritance")]
        SharingInheritanceReset,
        [Description("Added site collection admin")]
        SiteCollectionAdminAdded,
        [Description("Created site collection")]
        SiteCollectionCreated,
        [Description("Modified site")]
        SiteModified,
        /// <summary>
        /// SiteDeleted is last, at 45; adding an operation after it keeps every earlier number.
        /// </summary>
        [Description("Deleted site")]
        SiteDeleted
    }
}
