using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Requests
{
    /// <summary>A change to a sharing link: its settings as edited, the people added and removed, and a new password.</summary>
    public class ShareLinkRequest
    {
        public SharingLinkInformation SharingLinkInformation { get; set; }
        public List<SMPrincipal> AddedPrincipals { get; set; } = new List<SMPrincipal>();
        public List<ObjectSharingInformationUser> RemovedPrincipals { get; set; } = new List<ObjectSharingInformationUser>();
        public string Password { get; set; }
        /// <summary>Whether Password replaces the link's password (the dialog's placeholder text is not a password).</summary>
        public bool CanUpdatePassword { get; set; }
    }
}
