using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A SharePoint group of a site collection.</summary>
    public class SMGroup : SMPrincipal
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string OwnerTitle { get; set; }
        public SMPrincipal Owner { get; set; }
        public List<SMUser> Users { get; set; } = new List<SMUser>();
        /// <summary>The number of its users (the group grid's Users Count).</summary>
        public int UsersCount => Users?.Count ?? 0;
        public bool OnlyAllowMembersViewMembership { get; set; }
        public bool AllowMembersEditMembership { get; set; }
        public bool AllowRequestToJoinLeave { get; set; }
        public bool AutoAcceptRequestToJoinLeave { get; set; }
        public string RequestToJoinLeaveEmailSetting { get; set; }
        /// <summary>What the signed-in user may do with the group.</summary>
        public bool CanCurrentUserEditMembership { get; set; }
        public bool CanCurrentUserManageGroup { get; set; }
        public bool CanCurrentUserViewMembership { get; set; }
    }
}
