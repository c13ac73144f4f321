using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.Services.SecurityManager
{
    /// <summary>A web's permission inheritance: break it, restore it, and what the parent gives (the inheritance check).</summary>
    public partial class SKSecurityManager
    {
        public Task<bool> BreakRoleInheritance(Connection connection, string siteUrl, bool copyRoleAssignments)
        {
            var web = Web(connection, siteUrl);
            web.BreakRoleInheritance(copyRoleAssignments);
            Logger?.LogInfoMessage($"BreakRoleInheritance: {web.Url} has its own permissions (copied: {copyRoleAssignments}).");
            return Task.FromResult(web.HasUniqueRoleAssignments);
        }

        public Task<bool> ResetRoleInheritance(Connection connection, string siteUrl)
        {
            var web = Web(connection, siteUrl);
            if (web.ParentWeb == null)
            {
                Logger?.LogInfoMessage($"ResetRoleInheritance: {web.Url} is a site collection's root; it has no parent to inherit from.");
                return Task.FromResult(false);
            }
            web.ResetRoleInheritance();
            return Task.FromResult(!web.HasUniqueRoleAssignments);
        }

        public Task<List<SKMRoleAssignment>> GetParentRoleAssignments(Connection connection, string siteUrl)
        {
            var parent = Web(connection, siteUrl).ParentWeb;
            var result = parent == null ? new List<SKMRoleAssignment>()
                : parent.EffectiveRoleAssignments.Select(a => ToModel(parent, a, null)).ToList();
            return Task.FromResult(result);
        }
    }
}
