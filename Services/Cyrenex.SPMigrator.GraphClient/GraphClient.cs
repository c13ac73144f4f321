using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;

namespace Cyrenex.SPMigrator.GraphClient
{
    /// <summary>
    /// The signed-in account's directory roles, which decide whether governance treats it as a
    /// tenant administrator (every site collection of the tenant is offered to its jobs).
    /// </summary>
    public class GraphClient : GraphBaseClient
    {
        public GraphClient(MicrosoftConnection microsoftConnection, CyrenexBaseConfig cyrenexBaseConfig)
            : base(microsoftConnection, cyrenexBaseConfig)
        {
        }

        public Task<bool> IsSharePointAdministrator() => HasDirectoryRole("SharePoint Administrator");

        public Task<bool> IsGlobalAdministrator() => HasDirectoryRole("Global Administrator", "Company Administrator");

        /// <summary>Whether the account is a member of a directory role with one of these names; a tenant that lists none answers false.</summary>
        private async Task<bool> HasDirectoryRole(params string[] roleNames)
        {
            try
            {
                var memberOf = await GetCollectionAsync("me/memberOf");
                return memberOf.Any(o => ((string)o["@odata.type"] ?? "#microsoft.graph.directoryRole").EndsWith("directoryRole", StringComparison.OrdinalIgnoreCase)
                                         && roleNames.Any(n => n.Equals((string)o["displayName"], StringComparison.OrdinalIgnoreCase)));
            }
            catch (GraphRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound || ex.StatusCode == HttpStatusCode.Forbidden)
            {
                return false;
            }
        }
    }
}
