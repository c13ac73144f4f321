using System;

namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>The ticket a repository issues at login; requests carry it until it expires.</summary>
    public class AlfrescoToken
    {
        public string Ticket { get; set; }
        /// <summary>What requests carry: the ticket (sent base64-encoded as HTTP Basic authorization).</summary>
        public string AccessToken => Ticket;
        public DateTime ExpiresOn { get; set; }
    }
}
