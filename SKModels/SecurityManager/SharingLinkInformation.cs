using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A sharing link of a file or folder: where it points, who it is shared with and what it allows.</summary>
    public class SharingLinkInformation
    {
        public string ShareId { get; set; }
        /// <summary>The link's address.</summary>
        public string Link { get; set; }
        /// <summary>The names of the people it is shared with, separated by "; ".</summary>
        public string SharedWith { get; set; }
        /// <summary>The title of the list the shared file or folder is in.</summary>
        public string List { get; set; }
        /// <summary>The URL of the site the list is in.</summary>
        public string Site { get; set; }
        /// <summary>The shared file or folder's server-relative URL.</summary>
        public string ItemUrl { get; set; }
        public SharingLinkKind LinkKind { get; set; }
        public bool IsEditLink { get; set; }
        public bool AllowsAnonymousAccess { get; set; }
        /// <summary>Only the people it names may use it.</summary>
        public bool RestrictedShareMembership { get; set; }
        public bool CanAddExternalPrincipal { get; set; }
        public bool CanBlocksDownload { get; set; }
        public bool ForceCheckout { get; set; }
        public bool RequiresPassword { get; set; }
        public SMPrincipal PasswordLastModifiedBy { get; set; }
        public DateTime? Expiration { get; set; }
        public List<ObjectSharingInformationUser> LinkMembers { get; set; } = new List<ObjectSharingInformationUser>();
        /// <summary>The first member's name, or empty when the link names no one.</summary>
        public string LinkMember => LinkMembers != null && LinkMembers.Count > 0 ? LinkMembers[0].Name : string.Empty;
    }
}
