using System;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Deployment;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Deployment;
using MailHost;
using UpdateHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>
    /// A11 feedback / send report: mails go through EmailHelper to the mail server MailSettings
    /// names (the mail stand-in here). A0: the start-up update check asks the update-server
    /// stand-in through UpdateService.
    /// </summary>
    public class MailAndUpdateTests
    {
        private static int _port = 8600;

        [Fact]
        public void FeedbackMailReachesTheMailServerWithItsRecipients()
        {
            var smtp = MailServer.Start("127.0.0.1", 0);
            MailSettings.Host = "127.0.0.1";
            MailSettings.Port = smtp.Port;

            bool sent;
            using (var helper = new EmailHelper())
            {
                var body = helper.GetEmailTemplate(EmailTemplateFor.Feedback).Replace("{Name}", "Ann").Replace("{Feedback}", "Works well");
                sent = helper.SendEmail("Feedback", body, SKConstant.cyrenexMigratorAlias, SKConstant.cyrenexSupportAlias + ";" + SKConstant.cyrenexSalesAlias);
            }
            smtp.Stop();

            Assert.True(sent);
            var mail = Assert.Single(smtp.Messages);
            Assert.Equal(new[] { "support@localhost", "sales@localhost" }, mail.To.ToArray());
            Assert.Contains("Works well", mail.Data);
        }

        [Fact]
        public void RefusedMailIsReportedAsNotSent()
        {
            var smtp = MailServer.Start("127.0.0.1", 0);
            smtp.Mailboxes.Add(SKConstant.cyrenexSalesAlias);
            MailSettings.Host = "127.0.0.1";
            MailSettings.Port = smtp.Port;

            using (var helper = new EmailHelper())
                Assert.False(helper.SendEmail("Feedback", "x", SKConstant.cyrenexMigratorAlias, SKConstant.cyrenexSupportAlias));
            smtp.Stop();
            Assert.Empty(smtp.Messages);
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

            Assert.Null(await new UpdateService(new Version(1, 0)).GetNewVersionAsync());
        }
    }
}
