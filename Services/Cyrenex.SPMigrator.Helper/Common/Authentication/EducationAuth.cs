using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Helper.Common.Authentication
{
    /// <summary>
    /// The education Teams app's sign-in. Class teams are created app-only, so besides the user's
    /// sign-in it needs the tenant admin's consent (AdminLogin) and app-only tokens.
    /// </summary>
    public class EducationAuth : OAuth2V2
    {
        public EducationAuth()
            : base(AuthenticationModule.EducationTeams)
        {
        }

        public override List<string> Scopes => new List<string>
        {
            GraphResource + "/EduRoster.ReadWrite.All",
            GraphResource + "/Group.ReadWrite.All",
            GraphResource + "/User.Read.All"
        };

        /// <summary>An app-only access token of the education app in the tenant for scope ("resource/.default"); throws without the admin's consent.</summary>
        public static string GetClientCredentialsToken(string tenantId, string scope)
        {
            return (string)RequestToken(tenantId, AppOnlyForm(AuthenticationModule.EducationTeams, scope))["access_token"];
        }

        /// <summary>Whether an app-only token holds (as roles) every permission the education app asks on Graph.</summary>
        public static bool IsValidAdminToken(string token)
        {
            var roles = (ReadClaims(token)["roles"] as JArray)?.Select(r => (string)r).ToList() ?? new List<string>();
            return new EducationAuth().Scopes.All(s => roles.Contains(s.Substring(s.LastIndexOf('/') + 1)));
        }

        /// <summary>Signs the admin in at the tenant asking for the admin consent page (the app's permissions for the whole tenant).</summary>
        public static SKPageResponse AdminLogin(string userName, string password, string tenantId)
        {
            var auth = new EducationAuth();
            return auth.LoginAt(tenantId + "/oauth2", userName, password, string.Join(" ", auth.Scopes), "admin_consent");
        }
    }
}
