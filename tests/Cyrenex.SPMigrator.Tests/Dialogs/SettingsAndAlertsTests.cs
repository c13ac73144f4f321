/*
 * Checks three stores of user choices: app settings kept per key by MigrationHistoryManager, the
 * Teams intro dialog that keeps showing until it is closed with DontShowAgain set, and alert rules
 * that AlertManager saves, switches off and deletes. Each test gets its own folder under the temp
 * path, removed in Dispose. The intro test points Caliburn's static IoC.GetInstance at the test's
 * history manager and puts the old delegate back in finally, so later tests are unaffected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.Templates;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.Teams;
using Cyrenex.SPMigrator.WPF.App.Teams.Dialogs;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>
    /// Close dialog / Teams intro: choices kept under a settings key. Alerts: the Settings
    /// screen's rules kept by the alert manager.
    /// </summary>
    public class SettingsAndAlertsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes to a folder of its own and
        /// sees no other test's data.
        /// </summary>
        private readonly string _store = Path.Combine(Path.GetTempPath(), "dlg-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Deletes the folder recursively; the Exists check keeps Dispose from throwing when a test
        /// never created it.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(_store))
                Directory.Delete(_store, true);
        }

        [Fact]
        public async Task SettingIsKeptUnderItsKeyAndReplacedOnUpdate()
        {
            // A key with nothing stored reads back as null rather than as an empty value.
            var history = new MigrationHistoryManager(_store);
            Assert.Null(await history.GetAppSettingsAsync(SettingKeys.AppCloseSettings));

            // Writing AppCloseSettings twice, with AppSettings in between, checks that the second
            // write replaces the first and leaves the other key alone.
            await history.UpdateAppSettingsAsync(SettingKeys.AppCloseSettings, "{\"DontAskOnClose\":false}");
            await history.UpdateAppSettingsAsync(SettingKeys.AppSettings, "{\"NotShowTeamsIntro\":true}");
            await history.UpdateAppSettingsAsync(SettingKeys.AppCloseSettings, "{\"DontAskOnClose\":true}");

            // Reading through a second manager on the same folder keeps the checks from resting on
            // the first instance's in-memory state.
            var reread = new MigrationHistoryManager(_store);
            Assert.Equal("{\"DontAskOnClose\":true}", (await reread.GetAppSettingsAsync(SettingKeys.AppCloseSettings)).Value);
            Assert.Equal("{\"NotShowTeamsIntro\":true}", (await reread.GetAppSettingsAsync(SettingKeys.AppSettings)).Value);
        }

        // The Teams home's intro on a first run (nothing stored): it shows each time until OK is pressed with
        // "Don't show this again" ticked.
        [Fact]
        public void TeamsIntroShowsOnAFirstRunUntilDontShowAgainIsTicked()
        {
            // The stub records each dialog instead of showing it, so the test can count how many
            // intros were shown.
            var history = new MigrationHistoryManager(_store);
            var dialogs = new ShownDialogs();
            var ioc = IoC.GetInstance;
            // Every IoC lookup, whatever its service type or key, now returns this history
            // manager; the old delegate was kept in ioc.
            IoC.GetInstance = (service, key) => history;
            try
            {
                new TeamsHomeViewModel(history, new EventAggregator(), dialogs).ShowIntroDialog();
                // Closed without ticking the box, so nothing is stored and the next view model
                // shows the intro again.
                Assert.IsType<TeamsIntroDialogViewModel>(Assert.Single(dialogs.Shown)).Close();

                new TeamsHomeViewModel(history, new EventAggregator(), dialogs).ShowIntroDialog();
                var intro = Assert.IsType<TeamsIntroDialogViewModel>(dialogs.Shown[1]);
                intro.DontShowAgain = true;
                intro.Close();

                // No third dialog appears: with the box ticked, later intros are skipped.
                new TeamsHomeViewModel(history, new EventAggregator(), dialogs).ShowIntroDialog();
                Assert.Equal(2, dialogs.Shown.Count);
            }
            finally
            {
                IoC.GetInstance = ioc;
            }
        }

        /// <summary>
        /// Only the ShowModalPopup overload that takes a MetroDialogViewModel is supported,
        /// answering Ok at once; the other members throw NotSupportedException, so a call to any of
        /// them fails the test.
        /// </summary>
        private class ShownDialogs : IMetroDialogManager
        {
            public readonly List<MetroDialogViewModel> Shown = new List<MetroDialogViewModel>();

            public Task<MetroDialogResult> ShowModalPopup(MetroDialogViewModel viewModel, object parent)
            {
                Shown.Add(viewModel);
                return Task.FromResult(MetroDialogResult.Ok);
            }

            public Task<MetroDialogResult> ShowMetroDialog(MetroDialogViewModel viewModel) => throw new NotSupportedException();
            public Task<DialogResult> ShowConnectionMetroDialog(MetroDialogViewModel viewModel) => throw new NotSupportedException();
            public Task<ModalPopupResult> ShowModalPopup(DialogBase viewModel, object parent) => throw new NotSupportedException();
        }

        [Fact]
        public void AlertRuleIsSavedSwitchedOffAndDeleted()
        {
            var alerts = new AlertManager(_store);
            var rule = new Alert { ID = "r1", ToAddress = "ops@localhost", Status = MigrationConclusion.Failed, IsActive = true };
            rule.MigrationTypes.Add(MigrationModule.MigrateContent);
            alerts.SaveAlert(rule);

            // The Alert passed here carries only ID and IsActive; the asserts below require the
            // stored rule to keep its MigrationTypes, so the status change must not replace the
            // whole rule.
            alerts.ChangeAlertStatus(new Alert { ID = "r1", IsActive = false });
            var stored = Assert.Single(new AlertManager(_store).GetAllAlerts());
            Assert.False(stored.IsActive);
            Assert.Equal(MigrationModule.MigrateContent, Assert.Single(stored.MigrationTypes));

            // DeleteAlert hands back the same instance it was given.
            Assert.Same(rule, alerts.DeleteAlert(rule));
            Assert.Empty(alerts.GetAllAlerts());
        }
    }
}
