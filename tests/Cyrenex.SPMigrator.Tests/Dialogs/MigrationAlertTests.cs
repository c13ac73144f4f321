using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Templates;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Dialogs.AlertMessageDialog;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>
    /// A11 alerts: when a run ends, the saved rules watching its migration type and outcome get
    /// its summary through the mail server MailSettings names (a tiny SMTP listener here).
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
        public async Task OnlyTheRuleWatchingTheRunsTypeAndOutcomeIsMailed()
        {
            var alerts = new AlertManager(_store);
            var failedContent = new Alert { ID = "r1", ToAddress = "ops@localhost", CCAddress = "lead@localhost", Status = MigrationConclusion.Failed, IsActive = true };
            failedContent.MigrationTypes.Add(MigrationModule.MigrateContent);
            var completedContent = new Alert { ID = "r2", ToAddress = "other@localhost", Status = MigrationConclusion.Completed, IsActive = true };
            completedContent.MigrationTypes.Add(MigrationModule.MigrateContent);
            alerts.SaveAlert(failedContent);
            alerts.SaveAlert(completedContent);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            MailSettings.Host = "127.0.0.1";
            MailSettings.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var sender = new MigrationAlertSender(alerts);
            var report = new MigrationReport { Module = MigrationModule.Export, Status = MigrationConclusion.Failed, Error = 3, SourceName = "HR" };

            Assert.Equal(0, sender.SendAlerts(report));
            Assert.False(listener.Pending());

            report.Module = MigrationModule.MigrateContent;
            var session = Task.Run(() => Serve(listener));
            Assert.Equal(1, sender.SendAlerts(report));
            var lines = await session;
            Assert.Contains("RCPT TO:<ops@localhost>", lines);
            Assert.Contains("RCPT TO:<lead@localhost>", lines);
            Assert.DoesNotContain("other@localhost", lines);
            Assert.Contains("3 errors", lines);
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

        /// <summary>Answers one SMTP session and returns what the client sent.</summary>
        private static string Serve(TcpListener listener)
        {
            var lines = new List<string>();
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream))
            using (var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 localhost");
                bool inData = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                    var verb = line.Split(' ')[0].ToUpperInvariant();
                    if (inData) { if (line == ".") { inData = false; writer.WriteLine("250 queued"); } }
                    else if (verb == "DATA") { inData = true; writer.WriteLine("354 go on"); }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
            }
            listener.Stop();
            return string.Join("\n", lines);
        }
    }
}
