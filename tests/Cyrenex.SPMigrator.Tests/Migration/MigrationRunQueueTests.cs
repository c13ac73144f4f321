using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Migration
{
    /// <summary>
    /// The queue between a run's migrators and its screen: rows the migrators notify after the
    /// report starts wait, tagged with the report, until the screen's listener saves them; closing
    /// the queue ends the listener and later rows stay out of it.
    /// </summary>
    public class MigrationRunQueueTests
    {
        [Fact]
        public async Task RowsNotifiedDuringTheRunReachTheListenerWithTheReportId()
        {
            var config = new MigrationConfigPackage { MigrationModule = MigrationModule.MigrateSiteObjects };
            config.InitializeReport(MigrationSessionType.Migration);
            var listener = Task.Run(() => config.TransferredItems.GetConsumingEnumerable().ToList());

            // As the migrators do: a row first, then its final state (the same row) as Append.
            var row = new TransferredItem { Title = "Tasks", Status = ItemMigrationStatus.InProgress };
            config.NotifyItemTransferred(row);
            row.Status = ItemMigrationStatus.Success;
            config.NotifyItemTransferred(row, SaveMode.Append);
            config.FinishAddItems();
            config.NotifyItemTransferred(new TransferredItem { Title = "late" });

            var saved = await listener;
            Assert.Equal(new[] { SaveMode.INSERT, SaveMode.Append }, saved.Select(e => e.SaveMode).ToArray());
            Assert.All(saved, e => Assert.Equal(config.Report.Id, e.Item.SessionId));
            Assert.Equal(MigrationModule.MigrateSiteObjects, config.Report.Module);
        }
    }
}
