using System;
using System.IO;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.Templates;
using Cyrenex.SPMigrator.SKModels;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>
    /// Close dialog / Teams intro: choices kept under a settings key. Alerts: the Settings
    /// screen's rules kept by the alert manager.
    /// </summary>
    public class SettingsAndAlertsTests : IDisposable
    {
        private readonly string _store = Path.Combine(Path.GetTempPath(), "dlg-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_store))
                Directory.Delete(_store, true);
        }

        [Fact]
        public async Task SettingIsKeptUnderItsKeyAndReplacedOnUpdate()
        {
            var history = new MigrationHistoryManager(_store);
            // A key never set reads back as null, not as an empty setting.
            Assert.Null(await history.GetAppSettingsAsync(SettingKeys.AppCloseSettings));

            await history.UpdateAppSettingsAsync(SettingKeys.AppCloseSettings, "{\"DontAskOnClose\":false}");
            await history.UpdateAppSettingsAsync(SettingKeys.AppSettings, "{\"NotShowTeamsIntro\":true}");
            // A second update under the same key replaces its value; the other key's value is
            // untouched.
            await history.UpdateAppSettingsAsync(SettingKeys.AppCloseSettings, "{\"DontAskOnClose\":true}");

            var reread = new MigrationHistoryManager(_store);
            Assert.Equal("{\"DontAskOnClose\":true}", (await reread.GetAppSettingsAsync(SettingKeys.AppCloseSettings)).Value);
            Assert.Equal("{\"NotShowTeamsIntro\":true}", (await reread.GetAppSettingsAsync(SettingKeys.AppSettings)).Value);
        }

        [Fact]
        public void AlertRuleIsSavedSwitchedOffAndDeleted()
        {
            var alerts = new AlertManager(_store);
            var rule = new Alert { ID = "r1", ToAddress = "ops@localhost", Status = MigrationConclusion.Failed, IsActive = true };
            rule.MigrationTypes.Add(MigrationModule.MigrateContent);
            alerts.SaveAlert(rule);

            // Only ID and IsActive are given; the switch must change just the active flag, and the
            // saved migration types must survive.
            alerts.ChangeAlertStatus(new Alert { ID = "r1", IsActive = false });
            var stored = Assert.Single(new AlertManager(_store).GetAllAlerts());
            Assert.False(stored.IsActive);
            Assert.Equal(MigrationModule.MigrateContent, Assert.Single(stored.MigrationTypes));

            // DeleteAlert returns the very instance it was given.
            Assert.Same(rule, alerts.DeleteAlert(rule));
            Assert.Empty(alerts.GetAllAlerts());
        }
    }
}
