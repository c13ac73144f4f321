// A message the mail stand-in (MailServer) received: its envelope and the message as the client sent it.
using System;
using System.Collections.Generic;

namespace MailHost
{
    public class ReceivedMail
    {
        public DateTime ReceivedOn { get; set; }

        /// <summary>The envelope's sender (MAIL FROM).</summary>
        public string From { get; set; }

        /// <summary>The envelope's recipients (RCPT TO), To and CC alike.</summary>
        public List<string> To { get; } = new List<string>();

        /// <summary>The message as sent (headers and body, MIME encoded).</summary>
        public string Data { get; set; }

        /// <summary>The .eml file the message was kept in; null when the server keeps no folder.</summary>
        public string FilePath { get; set; }
    }
}
