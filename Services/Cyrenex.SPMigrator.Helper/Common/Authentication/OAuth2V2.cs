using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper.Common.Authentication
{
    /// <summary>The sign-in of one app registration at the identity platform's v2.0 endpoints (scopes, not resources, are asked for).</summary>
    public class OAuth2V2 : OAuth2
    {
        public OAuth2V2(AuthenticationModule authenticationModule, MigrationModule? migrationModule = null)
            : base(authenticationModule, migrationModule)
        {
        }
    }
}
