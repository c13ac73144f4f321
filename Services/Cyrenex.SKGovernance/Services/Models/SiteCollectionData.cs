using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>
    /// What one run of a data-collection job read from a site collection: the site, its webs,
    /// lists and libraries (with their item totals, hidden flag and versioning), content types, users, groups (with their users),
    /// unique permissions and documents. The reports are computed from it.
    /// </summary>
    public class SiteCollectionData
    {
        public Guid JobId { get; set; }
        public SPO365TenantSite Site { get; set; }
        public List<SPO365Web> Webs { get; set; } = new List<SPO365Web>();
        public List<SPO365List> Lists { get; set; } = new List<SPO365List>();
        public List<SMUser> Users { get; set; } = new List<SMUser>();
        public List<SMGroup> Groups { get; set; } = new List<SMGroup>();
        public List<SKMRoleAssignment> RoleAssignments { get; set; } = new List<SKMRoleAssignment>();
        /// <summary>The content types of its webs and lists (Scope says where each is defined).</summary>
        public List<SPContentType> ContentTypes { get; set; } = new List<SPContentType>();
        /// <summary>The files of its libraries.</summary>
        public List<SMItem> Documents { get; set; } = new List<SMItem>();
    }
}
