using System.Collections.Generic;

namespace Cyrenex.SPMigrator.Helper.Common.Authentication
{
    /// <summary>
    /// What a token request is made from: an authorization code, a refresh token, or an account's
    /// user name and password; for the resource (or the scopes) named, in the tenant named (the
    /// common endpoint when none).
    /// </summary>
    public class AuthorizeParameters
    {
        public string Code { get; set; }
        public string RefreshToken { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string TenantId { get; set; }
        /// <summary>The resource the token is for (e.g. the Graph address); its ".default" scope is asked.</summary>
        public string Resource { get; set; }
        public List<string> Scopes { get; set; }
    }
}
