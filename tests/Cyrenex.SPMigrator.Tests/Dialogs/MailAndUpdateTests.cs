/*
 * Sends a feedback mail through EmailHelper to a local SMTP server started per test and checks its
 * recipients and body, checks that a closed server makes SendEmail return false, and checks that
 * UpdateService offers only a release newer than its own version. MailSettings and
 * VersionInfo.ServerUrl are static, so each test sets them before use.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Deployment;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Deployment;
using netDumbster.smtp;
using UpdateHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>
    /// Feedback / send report: mails go through EmailHelper to the mail server MailSettings
    /// names (the mail stand-in here). The start-up update check asks the update-server
    /// stand-in through UpdateService.
    /// </summary>
    public class MailAndUpdateTests
    {
        /// <summary>
        /// The update test takes ++_port, so each update server it starts listens one port above
        /// the last.
        /// </summary>
        private static int _port = 8600;

        [Fact]
        public void FeedbackMailReachesTheMailServerWithItsRecipients()
        {
            var smtp = SimpleSmtpServer.Start();
            MailSettings.Host = "127.0.0.1";
            MailSettings.Port = smtp.Configuration.Port;

            bool sent;
            using (var helper = new EmailHelper())
            {
                // The template's {Name} and {Feedback} placeholders are filled by plain string
                // replacement before sending.
                var body = helper.GetEmailTemplate(EmailTemplateFor.Feedback).Replace("{Name}", "Ann").Replace("{Feedback}", "Works well");
                // Recipients are passed as one semicolon-separated string; the assertion below
                // expects them split into two addresses in the same order.
                sent = helper.SendEmail("Feedback", body, SKConstant.cyrenexMigratorAlias, SKConstant.cyrenexSupportAlias + ";" + SKConstant.cyrenexSalesAlias);
            }
            smtp.Stop();

            Assert.True(sent);
            var mail = Assert.Single(smtp.ReceivedEmail);
            Assert.Equal(new[] { "support@localhost", "sales@localhost" }, mail.ToAddresses.Select(a => a.Address).ToArray());
            Assert.Contains("Works well", mail.Data);
        }

        [Fact]
        public void UnreachableMailServerIsReportedAsNotSent()
        {
            var smtp = SimpleSmtpServer.Start();
            MailSettings.Host = "127.0.0.1";
            MailSettings.Port = smtp.Configuration.Port;
            // Stopping the server before sending leaves the port closed, so the send fails and is
            // expected to come back as false rather than as an exception.
            smtp.Stop();

            using (var helper = new EmailHelper())
                Assert.False(helper.SendEmail("Feedback", "x", SKConstant.cyrenexMigratorAlias, SKConstant.cyrenexSupportAlias));
        }

        [Fact]
        public async Task OnlyANewerReleaseIsOfferedAndAnUnreachableServerIsNoUpdate()
        {
            var server = UpdateServer.Start("http://127.0.0.1:" + (++_port));
            try
            {
                VersionInfo.ServerUrl = server.BaseUrl;
                server.LatestVersion = "2.5.0.0";

                var offered = await new UpdateService(new Version(2, 4, 0, 0)).GetNewVersionAsync();
                Assert.Equal("2.5.0.0", offered.Version);
                Assert.Equal(server.BaseUrl + "/download/setup.exe", offered.DownloadUrl);
                Assert.Null(await new UpdateService(new Version(2, 5, 0, 0)).GetNewVersionAsync());
            }
            finally
            {
                server.Stop();
            }

            // Runs after the server has stopped, so ServerUrl points at a closed port; the
            // expected null means a failed check is treated as no update.
            Assert.Null(await new UpdateService(new Version(1, 0)).GetNewVersionAsync());
        }
    }
}
