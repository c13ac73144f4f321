// Stand-in for the mail server the program's mails go through (feedback, sent reports, migration alerts). It is
// not a mail server: the SMTP work is netDumbster's (a fake SMTP server that takes every mail, relays nothing and
// asks no sign-in). This starts it on a port of this machine and keeps each message it takes as a .eml file in a
// folder (the message as sent, which a mail client opens).
using System;
using System.IO;
using System.Net;
using System.Threading;
using netDumbster.smtp;

namespace MailHost
{
    public static class MailServer
    {
        /// <summary>Starts listening at host (an address of this machine) and port; each message is written to folder.</summary>
        public static SimpleSmtpServer Start(string host, int port, string folder)
        {
            Directory.CreateDirectory(folder);
            var server = Configuration.Configure()
                .WithAddress(IPAddress.TryParse(host, out var address) ? address : IPAddress.Loopback)
                .WithPort(port)
                .Build();
            int count = 0;
            server.MessageReceived += (sender, e) =>
                File.WriteAllText(Path.Combine(folder, $"{DateTime.Now:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref count)}.eml"), e.Message.Data);
            return server;
        }
    }
}
