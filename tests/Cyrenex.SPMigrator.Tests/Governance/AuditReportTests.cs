/*
 * Starts a SharePointServer on a loopback port whose library holds a recent a.docx and an old.txt
 * dated 90 days back, then asks SPDataProvider.GetAuditReports for that site's rows over the last
 * 30 days, first unfiltered and then for external users only. The constructor builds a new server
 * for each test and Dispose stops it, so every test sees a fresh server on its own port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Governance
{
    /// <summary>The audit report rows the SharePoint stand-in's item records give (the audit grid's query).</summary>
    public class AuditReportTests : IDisposable
    {
        /// <summary>
        /// Shared by every instance and raised with Interlocked.Increment, so each test's server
        /// takes the next port (14701 first) rather than one an earlier test may still hold.
        /// </summary>
        private static int _port = 14700;
        private readonly SharePointServer _sp;
        private readonly string _url;

        public AuditReportTests()
        {
            _url = $"http://127.0.0.1:{Interlocked.Increment(ref _port)}";
            _sp = SharePointServer.Start(_url);
            var web = _sp.AddWeb("/sites/hr", "HR");
            var docs = web.AddList("Documents", "Shared Documents", true);
            var file = docs.SaveFile("Shared Documents/a.docx", Encoding.UTF8.GetBytes("1"), null);
            file.Values["Author"] = "alice";
            file.Values["Created"] = DateTime.UtcNow.AddDays(-3).ToString("yyyy-MM-ddTHH:mm:ssZ");
            file.Values["Editor"] = "guest_x.com#ext#";
            var old = docs.SaveFile("Shared Documents/old.txt", Encoding.UTF8.GetBytes("2"), null);
            // Both dates of old.txt lie 90 days back, so a Last30Days filter leaves it out and
            // only a.docx's two rows remain: its upload and its change.
            old.Values["Created"] = old.Values["Modified"] = DateTime.UtcNow.AddDays(-90).ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        [Fact]
        public async Task Rows_are_the_items_creations_and_changes_in_the_period()
        {
            var provider = new SPDataProvider(null);
            var resources = new List<SMResource> { new SMResource { SiteUrl = _url + "/sites/hr" } };

            var rows = await provider.GetAuditReports(resources, new AuditFilter { DateFilter = DateFilter.Last30Days });
            Assert.Equal(new[] { AuditOperation.FileModified, AuditOperation.FileUploaded }, rows.Select(r => r.Operation).ToArray());
            Assert.Equal("alice", rows[1].UserName);
            Assert.Equal("docx", rows[1].SourceFileExtension);

            // OnlyExternalUser keeps one of a.docx's two rows, and that row is flagged external,
            // so the upload by alice is not it.
            var external = await provider.GetAuditReports(resources, new AuditFilter { DateFilter = DateFilter.Last30Days, OnlyExternalUser = true });
            Assert.True(Assert.Single(external).IsExternalUser);
        }

        public void Dispose() => _sp.Stop();
    }
}
