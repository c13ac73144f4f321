namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>A Microsoft 365 account as its tenant lists it, with the tenant it belongs to.</summary>
    public class MicrosoftUser
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string UserPrincipalName { get; set; }
        public string Mail { get; set; }
        public string TenantId { get; set; }
        public string TenantName { get; set; }
    }
}
