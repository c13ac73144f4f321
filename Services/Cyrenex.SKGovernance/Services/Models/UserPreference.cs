using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>
    /// A user's governance preference for one connection (keyed by connection type, site URL and
    /// login name): whether the job-creation popup shows, and the tenant it was saved for.
    /// </summary>
    public class UserPreference
    {
        public Guid Id { get; set; }
        public string UserLoginName { get; set; }
        public ConnectionType ConenctionType { get; set; }
        public string SiteUrl { get; set; }
        public string TenantId { get; set; }
        public bool CanShowJobPopup { get; set; }
    }
}
