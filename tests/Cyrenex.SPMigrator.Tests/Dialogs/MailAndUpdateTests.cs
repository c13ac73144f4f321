using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Deployment;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Deployment;
using UpdateHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>
    /// A11 feedback / send report: mails go through EmailHelper to the mail server MailSettings
    /// names (a tiny SMTP listener here). A0: the start-up update check asks the update-server
    /// stand-in through UpdateService.
    /// </summary>
    public class MailAndUpdateTests
    {
        private static int _port = 8600;

        [Fact]
        public async Task FeedbackMailReachesTheMailServerWithItsRecipients()
        {
            var smtp = new TinySmtpServer(++_port, refuseRecipients: false);
            MailSettings.Host = "127.0.0.1";
            MailSettings.Port = smtp.Port;

            bool sent;
            using (var helper = new EmailHelper())
            {
                var body = helper.GetEmailTemplate(EmailTemplateFor.Feedback).Replace("{Name}", "Ann").Replace("{Feedback}", "Works well");
                sent = helper.SendEmail("Feedback", body, SKConstant.cyrenexMigratorAlias, SKConstant.cyrenexSupportAlias + ";" + SKConstant.cyrenexSalesAlias);
            }

            Assert.True(sent);
            var session = await smtp.Session;
            Assert.Contains("RCPT TO:<support@localhost>", session);
            Assert.Contains("RCPT TO:<sales@localhost>", session);
            Assert.Contains("Works well", session);
        }

        [Fact]
        public void RefusedMailIsReportedAsNotSent()
        {
            var smtp = new TinySmtpServer(++_port, refuseRecipients: true);
            MailSettings.Host = "127.0.0.1";
            MailSettings.Port = smtp.Port;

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

            Assert.Null(await new UpdateService(new Version(1, 0)).GetNewVersionAsync());
        }

        /// <summary>Answers one SMTP session and keeps what the client sent.</summary>
        private sealed class TinySmtpServer
        {
            private readonly TcpListener _listener;

            public TinySmtpServer(int port, bool refuseRecipients)
            {
                Port = port;
                _listener = new TcpListener(IPAddress.Loopback, port);
                _listener.Start();
                Session = Task.Run(() => Serve(refuseRecipients));
            }

            public int Port { get; }

            public Task<string> Session { get; }

            private async Task<string> Serve(bool refuseRecipients)
            {
                var lines = new List<string>();
                try
                {
                    using (var client = await _listener.AcceptTcpClientAsync())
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
                            if (inData)
                            {
                                if (line == ".") { inData = false; writer.WriteLine("250 queued"); }
                                continue;
                            }
                            var verb = line.Split(' ')[0].ToUpperInvariant();
                            if (verb == "EHLO" || verb == "HELO") writer.WriteLine("250 localhost");
                            else if (verb == "RCPT") writer.WriteLine(refuseRecipients ? "550 no such mailbox" : "250 ok");
                            else if (verb == "DATA") { inData = true; writer.WriteLine("354 go on"); }
                            else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                            else writer.WriteLine("250 ok");
                        }
                    }
                }
                finally
                {
                    _listener.Stop();
                }
                return string.Join("\n", lines);
            }
        }
    }
}
