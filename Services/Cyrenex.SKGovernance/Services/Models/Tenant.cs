using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>A tenant (or farm) registered for governance under a licence key; its table record is AzureDataModels.MasterEntity.</summary>
    public class Tenant
    {
        public Guid Id { get; set; }
        public string LicenseKey { get; set; }
        public SharePointVersion SharePointVersion { get; set; }
    }
}
