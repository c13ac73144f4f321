namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>A user (or a group as a member) of a site.</summary>
    public class SKUser : SKSiteObject
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string LoginName { get; set; }

        public string Email { get; set; }

        public bool IsSiteAdmin { get; set; }

        /// <summary>A group's description (when the member is a group).</summary>
        public string Description { get; set; }
    }
}
