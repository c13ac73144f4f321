using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>A SharePoint group of a site with its settings and members, as its properties dialog shows it.</summary>
    public class SKGroup : SKSiteObject
    {
        public int ID { get; set; }

        public string Title { get; set; }

        public string LoginName { get; set; }

        public string Description { get; set; }

        public string OwnerTitle { get; set; }

        public bool OnlyAllowMembersViewMembership { get; set; }

        public bool AllowMembersEditMembership { get; set; }

        public bool AllowRequestToJoinLeave { get; set; }

        public bool AutoAcceptRequestToJoinLeave { get; set; }

        public string RequestToJoinLeaveEmailSetting { get; set; }

        /// <summary>The group's members; null when they were not read.</summary>
        public List<SKUser> Users { get; set; }
    }
}
