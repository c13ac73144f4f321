using System;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A request someone made for access to a site (or an item of it), and what became of it.</summary>
    public class SMAccessRequest
    {
        public int Id { get; set; }
        /// <summary>The site the request was made on.</summary>
        public string SiteUrl { get; set; }
        /// <summary>The address access was asked for.</summary>
        public string RequestedUrl { get; set; }
        public SMUser RequestedBy { get; set; }
        /// <summary>The level asked for; an approval gives it.</summary>
        public string PermissionLevel { get; set; }
        public string Message { get; set; }
        public DateTime RequestedOn { get; set; }
        public SKAccessRequestStatus Status { get; set; }
    }
}
