using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper.Common.Authentication
{
    /// <summary>The SharePoint migrator app's sign-in: the sites, users and groups of the tenant through Graph.</summary>
    public class SharePointAuth : OAuth2V2
    {
        public SharePointAuth(MigrationModule? migrationModule = null)
            : base(AuthenticationModule.SharePointMigrator, migrationModule)
        {
        }

        public override List<string> Scopes => new List<string>
        {
            GraphResource + "/Sites.FullControl.All",
            GraphResource + "/User.Read.All",
            GraphResource + "/Group.ReadWrite.All"
        };
    }
}
