namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>A Box user or group (an item's creator, editor or owner, or an enterprise member an admin lists).</summary>
    public class BoxUserOrGroup
    {
        public string Id { get; set; }
        /// <summary>"user" or "group".</summary>
        public string Type { get; set; }
        public string Name { get; set; }
        /// <summary>The user's sign-in (e-mail address).</summary>
        public string Login { get; set; }
        /// <summary>"active", "inactive" ...</summary>
        public string Status { get; set; }
        /// <summary>"admin", "coadmin" or "user".</summary>
        public string Role { get; set; }
    }
}
