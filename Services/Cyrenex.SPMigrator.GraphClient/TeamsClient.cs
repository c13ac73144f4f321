using System.Net;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.GraphClient
{
    /// <summary>
    /// The Graph calls the Teams connection and chat screens make as the signed-in account: who
    /// it is, whether its tenant is an education tenant, and its OneDrive.
    /// </summary>
    public class TeamsClient : GraphBaseClient
    {
        public TeamsClient(MicrosoftConnection microsoftConnection, CyrenexBaseConfig cyrenexBaseConfig)
            : base(microsoftConnection, cyrenexBaseConfig)
        {
        }

        /// <summary>The signed-in user, with its tenant id.</summary>
        public new async Task<MicrosoftUser> GetCurrentUser()
        {
            var user = await base.GetCurrentUser();
            return new MicrosoftUser
            {
                Id = user.Id,
                DisplayName = user.DisplayName,
                UserPrincipalName = user.UserPrincipalName,
                Mail = user.Mail,
                TenantId = user.TenantId
            };
        }

        /// <summary>
        /// True when the tenant is an education tenant: Graph answers the signed-in user's
        /// education profile (/education/me) only there; not found or forbidden means it is not.
        /// </summary>
        public async Task<bool> IsEducationTeamsConnection()
        {
            try
            {
                await GetAsync("education/me");
                return true;
            }
            catch (GraphRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound || ex.StatusCode == HttpStatusCode.Forbidden || ex.StatusCode == HttpStatusCode.BadRequest)
            {
                return false;
            }
        }

        /// <summary>The address of the signed-in user's OneDrive.</summary>
        public async Task<string> GetMyOneDriveUrl()
        {
            return (string)(await GetAsync("me/drive"))["webUrl"];
        }
    }
}
