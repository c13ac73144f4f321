// Stand-in for a request for access SharePoint keeps on a web (its Access Requests list).
using System;

namespace SharePointHost
{
    public class SPAccessRequest
    {
        public int Id { get; set; }
        public SPPrincipal RequestedBy { get; set; }
        public string RequestedUrl { get; set; }
        public string PermissionLevel { get; set; } = "Edit";
        public string Message { get; set; }
        public DateTime RequestedOn { get; set; } = DateTime.UtcNow;
        /// <summary>Pending, Approved or Declined.</summary>
        public string Status { get; set; } = "Pending";
    }
}
