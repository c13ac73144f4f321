/*
 * Ties the Teams migrator app registration to the Graph permissions it asks an account to consent
 * to. The OAuth2 base does the sign-in, consent and token requests.
 */
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper.Common.Authentication
{
    /// <summary>The Teams migrator app's sign-in: teams, channels, their members and messages through Graph.</summary>
    public class TeamsAuth : OAuth2V2
    {
        public TeamsAuth(MigrationModule migrationModule)
            : base(AuthenticationModule.TeamsMigrator, migrationModule)
        {
        }

        /// <summary>
        /// Each read builds a new list, so changing it leaves the app's permissions unchanged.
        /// </summary>
        public override List<string> Scopes => new List<string>
        {
            GraphResource + "/Group.ReadWrite.All",
            GraphResource + "/Channel.Create",
            GraphResource + "/ChannelMessage.Send",
            GraphResource + "/TeamMember.ReadWrite.All",
            GraphResource + "/User.Read.All"
        };
    }
}
