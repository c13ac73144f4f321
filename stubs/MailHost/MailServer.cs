// Stand-in for the mail server the program's mails go through (feedback, sent reports, migration alerts). It is
// not a mail server: it listens for SMTP on a port of this machine, takes the mail of any sender for the mailboxes
// it holds (for every address while it holds none) and keeps each message: in Messages and, when it has a Folder,
// as a .eml file there (the message as sent, which a mail client opens). It relays nothing and asks no sign-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MailHost
{
    public class MailServer
    {
        private readonly TcpListener _listener;

        /// <summary>The port it listens on (the one the system chose when started at port 0).</summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Where each message is written as a .eml file; null keeps them in memory only.</summary>
        public string Folder { get; }

        /// <summary>The addresses mail is taken for; while empty, every address.</summary>
        public HashSet<string> Mailboxes { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public List<ReceivedMail> Messages { get; } = new List<ReceivedMail>();

        private MailServer(IPAddress address, int port, string folder)
        {
            _listener = new TcpListener(address, port);
            Folder = folder;
        }

        /// <summary>Starts listening at host (an address of this machine) and port.</summary>
        public static MailServer Start(string host, int port, string folder = null)
        {
            var server = new MailServer(IPAddress.TryParse(host, out var address) ? address : IPAddress.Loopback, port, folder);
            if (folder != null)
                Directory.CreateDirectory(folder);
            server._listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private async Task Loop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 localhost mail stand-in");
                var mail = new ReceivedMail();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    switch (verb)
                    {
                        case "HELO":
                        case "EHLO":
                            writer.WriteLine("250 localhost");
                            break;
                        case "MAIL":
                            mail = new ReceivedMail { From = AddressOf(line) };
                            writer.WriteLine("250 2.1.0 OK");
                            break;
                        case "RCPT":
                            string to = AddressOf(line);
                            if (Mailboxes.Count > 0 && !Mailboxes.Contains(to))
                            {
                                writer.WriteLine("550 5.1.1 No such mailbox: " + to);
                                break;
                            }
                            mail.To.Add(to);
                            writer.WriteLine("250 2.1.5 OK");
                            break;
                        case "DATA":
                            if (mail.To.Count == 0)
                            {
                                writer.WriteLine("503 5.5.1 No valid recipients");
                                break;
                            }
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var data = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                            mail.Data = data.ToString();
                            Keep(mail);
                            mail = new ReceivedMail();
                            writer.WriteLine("250 2.0.0 OK: queued");
                            break;
                        case "RSET":
                            mail = new ReceivedMail();
                            writer.WriteLine("250 2.0.0 OK");
                            break;
                        case "NOOP":
                            writer.WriteLine("250 2.0.0 OK");
                            break;
                        case "QUIT":
                            writer.WriteLine("221 2.0.0 Bye");
                            return;
                        default:
                            writer.WriteLine("502 5.5.2 Command not recognized");
                            break;
                    }
                }
            }
        }

        private void Keep(ReceivedMail mail)
        {
            lock (Messages)
            {
                mail.ReceivedOn = DateTime.Now;
                if (Folder != null)
                {
                    mail.FilePath = Path.Combine(Folder, $"{mail.ReceivedOn:yyyyMMdd-HHmmss}-{Messages.Count + 1}.eml");
                    File.WriteAllText(mail.FilePath, mail.Data);
                }
                Messages.Add(mail);
            }
        }

        /// <summary>The address of "MAIL FROM:&lt;a@b&gt;" or "RCPT TO:&lt;a@b&gt;".</summary>
        private static string AddressOf(string line)
        {
            int colon = line.IndexOf(':');
            string address = colon < 0 ? string.Empty : line.Substring(colon + 1).Trim();
            int end = address.IndexOf('>');
            return (end >= 0 ? address.Substring(0, end) : address).TrimStart('<').Trim();
        }
    }
}
