/*
 * Checks the governance activity search and the folder and file grids against a SharePoint server
 * holding one HR site, whose document library gets three files, each with an author and Created
 * and Modified times set a day back. Searches go through SPDataProvider.GetAuditReports with a
 * 30-day window; the grids go through DocumentsAnalytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Governance
{
    /// <summary>The activity search's query (audit rows searched in one column or in all, a page at a time) and the file and folder grids' reads.</summary>
    public class ActivitySearchTests : IDisposable
    {
        private static int _port = 18000;
        private readonly SharePointServer _sp;
        private readonly string _url;

        public ActivitySearchTests()
        {
            _url = $"http://127.0.0.1:{Interlocked.Increment(ref _port)}";
            _sp = SharePointServer.Start(_url);
            var docs = _sp.AddWeb("/sites/hr", "HR").AddList("Documents", "Shared Documents", true);
            // The third file's name contains the first author's name though its author differs, so
            // a search in all columns is expected to find two files and a search by user name one.
            foreach (var (name, author) in new[] { ("plan.docx", "alice"), ("budget.xlsx", "bob"), ("alice-notes.txt", "carol") })
            {
                var file = docs.SaveFile("Shared Documents/" + name, Encoding.UTF8.GetBytes("1"), null);
                file.Values["Author"] = author;
                // One day back keeps each file inside the Last30Days filter.
                file.Values["Created"] = file.Values["Modified"] = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ssZ");
            }
        }

        [Fact]
        public async Task SearchMatchesTheChosenColumnOrAnyColumnAndPages()
        {
            var provider = new SPDataProvider(null);
            var resources = new List<SMResource> { new SMResource { SiteUrl = _url + "/sites/hr" } };
            var filter = new AuditFilter { DateFilter = DateFilter.Last30Days };

            // The upper-case term must match the lower-case author, so the user name search is
            // expected to ignore case.
            var byUser = await provider.GetAuditReports(resources, filter, "ALICE", GovernanceItemsPerPage.None, 0, "User Name");
            Assert.Equal(new[] { "plan.docx" }, byUser.Select(r => r.SourceFileName).Distinct());

            Assert.Equal(2, (await provider.GetAuditReports(resources, filter, "alice", GovernanceItemsPerPage.None, 0, "")).Select(r => r.SourceFileName).Distinct().Count());
            // An empty term with a null column counts all three rows.
            Assert.Equal(3, await provider.GetAuditReportsSearchCount(resources, filter, "", null));
            // With a thousand rows a page, page index 2 lies past the three rows, so the result is
            // empty.
            Assert.Empty(await provider.GetAuditReports(resources, filter, "", GovernanceItemsPerPage.Thousand, 2, null));
        }

        [Fact]
        public async Task FolderAndFileGridsReadTheListFromTheServer()
        {
            var docs = _sp.FindWeb("/sites/hr").Lists.Single();
            docs.AddFolder("Shared Documents", "Q1");
            docs.SaveFile("Shared Documents/Q1/big.bin", new byte[50], null);
            var list = new SMList { Url = _url + "/sites/hr/Shared Documents" };
            var analytics = new Cyrenex.SKGovernance.Services.Analytics.DocumentsAnalytics(null, null, null);

            var folder = Assert.Single(await analytics.GetFolderProperties(null, list, new AuditFilter()));
            // Q1 holds one 50-byte file, so its row is expected to report one file and 50 bytes;
            // 50L matches a size held as a long.
            Assert.Equal(new object[] { "Q1", 1, 50L }, new object[] { folder.Name, folder.TotalFileCount, folder.TotalSize });
            Assert.Equal("big.bin", (await analytics.GetItemPropertiesOfFile(null, list)).OrderByDescending(f => f.FileSize).First().ItemTitle);
        }

        public void Dispose() => _sp.Stop();
    }
}
