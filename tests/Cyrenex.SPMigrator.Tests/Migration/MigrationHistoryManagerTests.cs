/*
 * Tests a migration history store that keeps its data under a temporary folder unique to each
 * test. They check that reports and their transferred-item rows survive into a new manager over
 * the same folder, that rows are filtered by report id and status, and that recent reports come
 * back newest first. They also check that the items view model opens a session tab whose rows load
 * from that store. Dispose deletes the folder after each test.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using Cyrenex.SPMigrator.WPF.App.Reporting;
using Caliburn.Micro;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Migration
{
    /// <summary>The store the migration screens write each run's report and report rows into.</summary>
    public class MigrationHistoryManagerTests : IDisposable
    {
        /// <summary>
        /// The Guid in the folder name keeps each test instance's history apart, so one test never
        /// reads rows another test saved.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "history-" + Guid.NewGuid());

        public void Dispose()
        {
            // The check covers a test that failed before anything created the folder; the
            // recursive delete removes whatever the manager wrote.
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        // A run saves its report and rows, then updates a row; a new manager reads them back.
        [Fact]
        public async Task RowsUpdatedByIdAreReadBackByReportAndStatus()
        {
            var report = new MigrationReport();
            var history = new MigrationHistoryManager(_folder);
            await history.SaveMigrationReportAsync(report);
            var row = new TransferredItem { Title = "plan.txt", SessionId = report.Id, Status = ItemMigrationStatus.Migrating };
            await history.SaveTransferredItemDetailsAsync(row);
            // This row has the same status but a different session, so the queries below must not
            // return it under report.Id.
            await history.SaveTransferredItemDetailsAsync(new TransferredItem { Title = "other", SessionId = Guid.NewGuid(), Status = ItemMigrationStatus.Migrating });

            row.Status = ItemMigrationStatus.Migrated;
            // The update is matched by ItemId, so the Migrating row must change in place rather
            // than gain a Migrated twin; the Empty assertion below relies on that.
            await history.UpdateTransferredItemDetailsAsync(row, row.ItemId);

            // A second manager over the same folder proves the data reached disk and was not only
            // held by the first instance.
            var reread = new MigrationHistoryManager(_folder);
            Assert.NotNull(await reread.GetMigrationReportAsync(report.Id));
            Assert.Empty(await reread.GetAllTransferredItemDetailsAsync(report.Id, ItemMigrationStatus.Migrating));
            Assert.Equal("plan.txt", Assert.Single(await reread.GetAllTransferredItemDetailsAsync(report.Id, ItemMigrationStatus.Migrated)).Title);
        }

        // The home tabs' recent sessions: the last reports saved, newest first, at most the count asked.
        [Fact]
        public async Task RecentSessionsAreTheNewestReportsFirst()
        {
            var history = new MigrationHistoryManager(_folder);
            var reports = new[] { new MigrationReport(), new MigrationReport(), new MigrationReport() };
            foreach (var report in reports)
                await history.SaveMigrationReportAsync(report);

            // With three reports saved and a count of 2, the expected ids are reports[2] then
            // reports[1], and the oldest is left out.
            var recent = await history.GetRecentMigrationSessionsAsync(2);

            Assert.Equal(new[] { reports[2].Id, reports[1].Id }, recent.ConvertAll(r => r.Id));
        }

        // A recent session no open tab shows (migrationhomeviewmodel.OpenRecentHistoryItem) opens its report tab.
        [Fact]
        public async Task RecentSessionNoTabShowsOpensItsReportTab()
        {
            var history = new MigrationHistoryManager(_folder);
            var report = new MigrationReport { Module = MigrationModule.MigrateContent };
            await history.SaveMigrationReportAsync(report);
            await history.SaveTransferredItemDetailsAsync(new TransferredItem { Title = "plan.txt", SessionId = report.Id, Status = ItemMigrationStatus.Failed });
            var host = new BaseMigrationItemsViewModel(new EventAggregator(), history, null);

            host.AddItemPreMigrationSessionDetails((await history.GetRecentMigrationSessionsAsync(1))[0]);

            var tab = Assert.IsType<MigrationSessionDetailsViewModel>(host.ActiveItem);
            Assert.Equal(report.Id, tab.SessionId);
            // Rows reach the tab asynchronously after it opens, so the test polls up to 100 times
            // at 20 ms (about two seconds) before asserting.
            for (int i = 0; i < 100 && tab.TransferredItems.Count == 0; i++)
                await Task.Delay(20);
            Assert.Equal("plan.txt", Assert.Single(tab.TransferredItems).Title);
        }
    }
}
