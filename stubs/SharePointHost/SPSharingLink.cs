// Stand-in for a sharing link SharePoint keeps on a file or folder of a web.
using System;
using System.Collections.Generic;

namespace SharePointHost
{
    public class SPSharingLink
    {
        public string ShareId { get; set; } = Guid.NewGuid().ToString("d");
        public string Url { get; set; }
        /// <summary>Server-relative URL of the shared file or folder.</summary>
        public string ItemUrl { get; set; }
        public SPList List { get; set; }
        /// <summary>SharePoint's name of the kind: Direct, OrganizationView, OrganizationEdit, AnonymousView, AnonymousEdit.</summary>
        public string LinkKind { get; set; } = "Direct";
        public bool IsEditLink { get; set; }
        public string Password { get; set; }
        public SPPrincipal PasswordLastModifiedBy { get; set; }
        public DateTime? Expiration { get; set; }
        public List<SPPrincipal> Members { get; } = new List<SPPrincipal>();
    }
}
