/*
 * Checks that SKMigrationHelper adds a "No warnings" success row to the report after a check that
 * flagged nothing. It repeats the call after a check that reported a warning row and checks the
 * report's row count.
 */
using System.Linq;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.MigrateContent
{
    /// <summary>The row a screen adds after a check (AddNoWarningLogForMigrationReport): only when the check flagged nothing.</summary>
    public class NoWarningReportRowTests
    {
        [Fact]
        public void CleanCheckGetsOneRowAndFlaggedCheckNone()
        {
            var config = new MigrationConfigPackage { MigrationModule = MigrationModule.MigrateSiteObjects };
            // The report has to be initialised before the helper is called, because the helper
            // writes its rows into config.ReportItems.
            config.InitializeReport(MigrationSessionType.Migration);
            using (var helper = new SKMigrationHelper(config))
            {
                helper.AddNoWarningLogForMigrationReport("http://127.0.0.1/src", "http://127.0.0.1/dst", "Groups", SharePointSiteObject.Group, ActionType.PreCheck);
                var row = Assert.Single(config.ReportItems);
                Assert.Equal(ItemMigrationStatus.Success, row.Status);
                Assert.Contains("No warnings", row.Details);

                config.InitializeReport(MigrationSessionType.Migration);
                // Re-initialising starts a fresh check. The transferred Warning item stands for
                // something that check flagged.
                config.NotifyItemTransferred(new TransferredItem { Title = "Owners", Status = ItemMigrationStatus.Warning });
                helper.AddNoWarningLogForMigrationReport("http://127.0.0.1/src", "http://127.0.0.1/dst", "Groups", SharePointSiteObject.Group, ActionType.PreCheck);
                // The count of two pins what a flagged check leaves in the report, so a change
                // that adds another no-warnings row after a warning fails here.
                Assert.Equal(2, config.ReportItems.Count);
            }
        }
    }
}
