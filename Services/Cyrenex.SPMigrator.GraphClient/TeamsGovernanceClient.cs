/*
 * Lists the tenant's teams by reading the "teams" collection through the base client's
 * GetCollectionAsync and keeping only each item's id and display name as an MSGroup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels.Governance.Teams;

namespace Cyrenex.SPMigrator.GraphClient
{
    /// <summary>The tenant's teams, as governance offers them to data-collection jobs.</summary>
    public class TeamsGovernanceClient : GraphBaseClient
    {
        public TeamsGovernanceClient(MicrosoftConnection microsoftConnection, CyrenexBaseConfig cyrenexBaseConfig)
            : base(microsoftConnection, cyrenexBaseConfig)
        {
        }

        public async Task<List<MSGroup>> GetTeams()
        {
            // The list keeps the order in which the collection returns its items.
            return (await GetCollectionAsync("teams"))
                .Select(t => new MSGroup { Id = (string)t["id"], DisplayName = (string)t["displayName"] })
                .ToList();
        }
    }
}
