/*
 * Checks the data provider on a site's groups, users, workflows and permission levels against a
 * local SharePoint server. Results are read back either through the provider or straight from the
 * server's objects. One test follows a user through group membership and deletion and lists and
 * deletes workflows. The other shows that a built-in level is refused while a custom level is
 * removed together with its role assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Connections
{
    /// <summary>The site item and workflow explorers list and delete a site's groups, users, permission levels and workflows.</summary>
    public class SiteItemExplorerProviderTests
    {
        /// <summary>
        /// Both tests draw from this counter, so the first server started gets 7731 and the other
        /// gets 7732.
        /// </summary>
        private static int _port = 7730;

        [Fact]
        public void ProviderListsGroupMembersAndWorkflowsAndDeletesAUserEverywhere()
        {
            string baseUrl = $"http://127.0.0.1:{Interlocked.Increment(ref _port)}";
            var sp = SharePointServer.Start(baseUrl);
            try
            {
                var root = sp.FindWeb("/");
                var ann = sp.AddUser("i:0#.f|membership|ann@contoso.com", "Ann", "ann@contoso.com");
                var owners = sp.AddGroup("Site Owners");
                owners.Members.Add(ann);
                var tasks = root.AddList("Tasks", "Lists/Tasks", false);
                // A workflow tied to a list is expected to be not reusable; the one below has no
                // AssociatedListId and is expected to be reusable.
                root.Workflows.Add(new SPWorkflow { Name = "Approval", AssociatedListId = tasks.Id });
                root.Workflows.Add(new SPWorkflow { Name = "Archive" });

                using (var provider = new SPDataProvider(new Connection { SiteUrl = baseUrl }, baseUrl, null))
                {
                    var group = provider.GetGroups().Single();
                    Assert.Equal(SharePointSiteObject.SPGroups, group.SPSiteObject);
                    Assert.Equal(new[] { "Ann" }, provider.GetGroupUsers(null, group).Select(u => u.Name));

                    var workflows = provider.GetWorkflows();
                    Assert.Equal(new[] { "Approval", "Archive" }, workflows.Select(w => w.Name));
                    Assert.Equal(new[] { false, true }, workflows.Select(w => w.IsReusable));
                    // Deletes the second workflow, the reusable one, and the next listing must
                    // hold only the first.
                    provider.DeleteWorkflow(workflows[1]);
                    Assert.Equal(new[] { "Approval" }, provider.GetWorkflows().Select(w => w.Name));

                    // A user deleted from the site leaves its groups too.
                    provider.DeleteUsers(new List<string> { ann.LoginName });
                    Assert.Empty(provider.GetGroupProperty(group, true).Users);
                }
            }
            finally
            {
                sp.Stop();
            }
        }

        [Fact]
        public void FullControlCannotBeDeletedButACustomLevelGoesFromItsAssignments()
        {
            string baseUrl = $"http://127.0.0.1:{Interlocked.Increment(ref _port)}";
            var sp = SharePointServer.Start(baseUrl);
            try
            {
                var root = sp.FindWeb("/");
                root.RoleDefinitions.Add("Approve");
                var visitors = sp.AddGroup("Visitors");
                // The custom level is given to a group, so deleting the level must also clear this
                // assignment.
                root.AddRoleAssignment(visitors, "Approve");

                using (var provider = new SPDataProvider(new Connection { SiteUrl = baseUrl }, baseUrl, null))
                {
                    var levels = provider.GetPermissions();
                    // The levels are fetched once and reused below; Full Control must throw
                    // InvalidOperationException rather than be removed.
                    Assert.Throws<InvalidOperationException>(() => provider.DeletePermissionLevels(levels.Where(l => l.Name == "Full Control").ToList()));

                    provider.DeletePermissionLevels(levels.Where(l => l.Name == "Approve").ToList());
                    Assert.DoesNotContain("Approve", provider.GetPermissions().Select(l => l.Name));
                    // Reads the server's own web, so this checks the stored assignments and not
                    // just what the provider reports.
                    Assert.Empty(root.RoleAssignments);
                }
            }
            finally
            {
                sp.Stop();
            }
        }
    }
}
