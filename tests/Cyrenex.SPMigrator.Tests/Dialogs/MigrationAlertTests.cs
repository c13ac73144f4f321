using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Templates;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Dialogs.AlertMessageDialog;
using netDumbster.smtp;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>
    /// Alerts: when a run ends, the saved rules watching its migration type and outcome get
    /// its summary through the mail server MailSettings names (the mail stand-in here).
    /// </summary>
    public class MigrationAlertTests : IDisposable
    {
        private readonly string _store = Path.Combine(Path.GetTempPath(), "alert-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_store))
                Directory.Delete(_store, true);
        }

        [Fact]
        public void OnlyTheRuleWatchingTheRunsTypeAndOutcomeIsMailed()
        {
            var alerts = new AlertManager(_store);
            var failedContent = new Alert { ID = "r1", ToAddress = "ops@localhost", CCAddress = "lead@localhost", Status = MigrationConclusion.Failed, IsActive = true };
            failedContent.MigrationTypes.Add(MigrationModule.MigrateContent);
            var completedContent = new Alert { ID = "r2", ToAddress = "other@localhost", Status = MigrationConclusion.Completed, IsActive = true };
            completedContent.MigrationTypes.Add(MigrationModule.MigrateContent);
            alerts.SaveAlert(failedContent);
            alerts.SaveAlert(completedContent);

            var smtp = SimpleSmtpServer.Start();
            MailSettings.Host = "127.0.0.1";
            MailSettings.Port = smtp.Configuration.Port;
            var sender = new MigrationAlertSender(alerts);
            var report = new MigrationReport { Module = MigrationModule.Export, Status = MigrationConclusion.Failed, Error = 3, SourceName = "HR" };

            Assert.Equal(0, sender.SendAlerts(report));
            Assert.Equal(0, smtp.ReceivedEmailCount);

            report.Module = MigrationModule.MigrateContent;
            Assert.Equal(1, sender.SendAlerts(report));
            smtp.Stop();
            var mail = Assert.Single(smtp.ReceivedEmail);
            Assert.Equal(new[] { "ops@localhost", "lead@localhost" }, mail.ToAddresses.Concat(mail.CcAddresses).Select(a => a.Address).ToArray());
            Assert.Contains("3 errors", mail.Data);
        }

        [Fact]
        public void RuleListOffersTheModulesTheScreensStamp()
        {
            // ExportViewModel reports as ExportToFileSystem, AlfrescoToSPContentViewModel as Alfresco, InfoPath and the
            // database export as their screens' modules, the bulk edit sheet runs as BulkImport/BulkExport and a
            // scheduled file system to Teams run as FileSystemToTeams.
            var offered = new AlertMessageDialogViewModel(null).MigrationTypeOptions.Select(o => o.Module).ToList();

            foreach (var stamped in new[] { MigrationModule.ExportToFileSystem, MigrationModule.Alfresco, MigrationModule.InfoPathForms,
                MigrationModule.SourceToTargetDatabase, MigrationModule.BulkImport, MigrationModule.BulkExport, MigrationModule.FileSystemToTeams })
                Assert.Contains(stamped, offered);
        }
    }
}
