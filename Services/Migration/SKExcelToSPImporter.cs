using System;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Turns spreadsheet values into SharePoint values of the run's destination.</summary>
    public class SKExcelToSPImporter : SharePointServiceBase, ISKExcelToSPImporter
    {
        public SKExcelToSPImporter(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// Each name (comma or semicolon separated: a login, display name or email) that the
        /// destination knows gives its login name; unknown names are left out.
        /// </summary>
        public Task<string> GetUserOrGroupLoginNames(string names, bool isGroup = false)
        {
            if (string.IsNullOrWhiteSpace(names))
                return Task.FromResult(string.Empty);
            var web = Web(MigrationConfig?.DestinationConnection, MigrationConfig?.CurrentDestinationWeb?.SiteUrl);
            var logins = names.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => web.Server.ResolvePrincipal(n, isGroup)?.LoginName)
                .Where(l => l != null);
            return Task.FromResult(string.Join(",", logins));
        }
    }
}
