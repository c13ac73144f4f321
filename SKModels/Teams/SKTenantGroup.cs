namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A Microsoft 365 group of the tenant; IsTeam when it has a team.</summary>
    public class SKTenantGroup
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        /// <summary>"Public" or "Private".</summary>
        public string Visibility { get; set; }
        public string MailNickName { get; set; }
        /// <summary>The group's mail address (its alias @ the tenant's domain).</summary>
        public string Mail { get; set; }
        public string TeamTemplate { get; set; }
        public bool IsTeam { get; set; }
        public string SiteUrl { get; set; }
    }
}
