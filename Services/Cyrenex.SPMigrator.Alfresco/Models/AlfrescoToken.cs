using System;

namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>The ticket a repository issues at login; requests carry it until it expires.</summary>
    public class AlfrescoToken
    {
        public string Ticket { get; set; }
        public DateTime ExpiresOn { get; set; }
    }
}
