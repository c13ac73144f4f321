using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;

namespace Cyrenex.SPMigrator.Teams
{
    /// <summary>
    /// The Teams side of a SharePoint to Teams job: a library that becomes a channel gets it here
    /// (found by name or created); its files then go into the channel's folder of the team site.
    /// </summary>
    public class SKSharepointToTeamsImporter : TeamsMigratorBase, ISKSharepointToTeamsImporter
    {
        public SKSharepointToTeamsImporter(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task<SKChannel> CreateChannel(MicrosoftConnection connection, string name, string description, string teamId)
        {
            using (var client = NewClient(connection))
                return (await EnsureChannel(client, teamId, name, description, KindOfChannel.Public)).Channel;
        }

        /// <summary>
        /// The channel the library becomes, named after its CustomName; Url is the channel's files
        /// folder in the team site. Null (and a report row) when Graph refuses.
        /// </summary>
        public async Task<SKChannelMigrationInfo> StartChannelMigration(MicrosoftConnection connection, string teamId, SPToTeamsCopyOptionsMessage copyOptions)
        {
            string name = copyOptions.TeamMigrationItem.CustomName;
            try
            {
                using (var client = NewClient(connection))
                {
                    var info = await EnsureChannel(client, teamId, name, name, KindOfChannel.Public);
                    info.Channel.Url = (string)(await client.GetAsync($"teams/{teamId}/channels/{info.Channel.Id}/filesFolder"))["webUrl"] ?? info.Channel.Url;
                    return info;
                }
            }
            catch (GraphClient.GraphRequestException ex)
            {
                ReportError(name, SKModels.SharePointSiteObject.CHANNEL, ex);
                return null;
            }
        }
    }
}
