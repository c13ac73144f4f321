// Stand-in for Cyrenex.SharePoint.Client.APIClient, the client of the product's own licence-bound
// web API (stored Slack and Microsoft 365 sign-ins, the shared Slack token generated from the
// licence). That service is not rebuilt and no licence is in force here, so every call is refused
// with LicenseRefusedException; the callers log it and show the refusal. It never makes a token.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SharePoint.Client
{
    public class APIClient : IDisposable
    {
        private const string Refusal = "The licensed web API refused the request: no valid licence is in force.";

        public APIClient(CyrenexBaseConfig migrationConfig)
        {
        }

        /// <summary>The stored sign-ins of a workspace's Slack members: refused.</summary>
        public Task<List<SlackDBUser>> GetSlackUsers(string adminUserId, string workspaceId, string slackToken)
        {
            return Task.FromException<List<SlackDBUser>>(new LicenseRefusedException(Refusal));
        }

        /// <summary>The stored sign-ins of a tenant's Microsoft 365 users: refused.</summary>
        public Task<List<M365DBUser>> GetTeamsUsers(string microsoftConnectionId, string tenantId, string slackToken)
        {
            return Task.FromException<List<M365DBUser>>(new LicenseRefusedException(Refusal));
        }

        /// <summary>The shared Slack token for the licence: refused.</summary>
        public SlackToken GenerateToken(LicenseModel license, string sasToken)
        {
            throw new LicenseRefusedException(Refusal);
        }

        public void Dispose()
        {
        }
    }
}
