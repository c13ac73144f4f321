using Cyrenex.SPMigrator.SKModels;
using System;
using System.Linq;
using System.Net.Mail;

namespace Cyrenex.SPMigrator.Services
{
    /// <summary>
    /// Sends the program's mails (feedback, sent reports, alerts) as HTML through the mail server
    /// MailSettings names, and gives each kind of mail its template. A template holds
    /// {Placeholders} the sender replaces; its header band is white (#FFFFFF) until the sender
    /// colours it.
    /// </summary>
    public class EmailHelper : IDisposable
    {
        private readonly SmtpClient client;

        public EmailHelper()
        {
            client = new SmtpClient(MailSettings.Host, MailSettings.Port)
            {
                DeliveryMethod = SmtpDeliveryMethod.Network,
                UseDefaultCredentials = false
            };
        }

        public string GetEmailTemplate(EmailTemplateFor templateFor)
        {
            switch (templateFor)
            {
                case EmailTemplateFor.Feedback:
                    return Frame("<p><b>Name:</b> {Name}</p><p><b>Feedback:</b></p><p>{Feedback}</p>");
                case EmailTemplateFor.SendReport:
                    return Frame("<p><b>Name:</b> {Name}</p><p><b>Email:</b> {Email}</p><p><b>Issue:</b> {IssueSummary}</p><p><b>Remarks:</b></p><p>{Remarks}</p>");
                case EmailTemplateFor.MigrationAlert:
                    return Frame("<p><b>Migration:</b> {Module}</p><p><b>Status:</b> {Status}</p><p><b>Source:</b> {Source}</p><p><b>Destination:</b> {Destination}</p>");
                default:
                    throw new ArgumentOutOfRangeException(nameof(templateFor), templateFor, null);
            }
        }

        /// <summary>
        /// Sends an HTML mail from one address to the addresses of "to" (and "cc"), each list
        /// separated by ';' or ','. False when the server refuses it or cannot be reached.
        /// </summary>
        public bool SendEmail(string subject, string body, string from, string to, string cc = null)
        {
            using (var message = new MailMessage { From = new MailAddress(from), Subject = subject, Body = body, IsBodyHtml = true })
            {
                foreach (var address in Split(to))
                    message.To.Add(address);
                foreach (var address in Split(cc))
                    message.CC.Add(address);
                if (message.To.Count == 0)
                    return false;

                try
                {
                    client.Send(message);
                    return true;
                }
                catch (SmtpException)
                {
                    return false;
                }
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }

        private static string[] Split(string addresses) =>
            (addresses ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Trim()).Where(a => a.Length > 0).ToArray();

        private static string Frame(string content) =>
            "<html><body style=\"font-family:Segoe UI,Arial\">" +
            "<div style=\"background:#FFFFFF;border-bottom:3px solid {TemplateColor};padding:10px\"><h2 style=\"color:#000000\">{Header}</h2></div>" +
            "<div style=\"padding:10px\">" + content + "</div>" +
            "<div style=\"padding:10px;color:#808080\">Version {Version} &middot; Licence {LicenseType} &middot; Key {ActivationKey}</div>" +
            "</body></html>";
    }
}
