namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A user of the tenant.</summary>
    public class SKTeamsUser
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string UserPrincipalName { get; set; }
        /// <summary>
        /// Mail and UserPrincipalName are separate values; either may be null.
        /// </summary>
        public string Mail { get; set; }
        public string TenantId { get; set; }
    }
}
