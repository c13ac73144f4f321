using System;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A Microsoft 365 user's stored sign-in, used to post a migrated chat as that user. Its tokens
    /// are kept encrypted at rest (EncryptionService.DecryptTokenObject opens them).
    /// </summary>
    public class M365DBUser
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string TenantId { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpireDate { get; set; }
    }
}
