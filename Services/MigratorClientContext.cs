using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.Services
{
    /// <summary>
    /// What the whole program shares while it runs: the licence it runs under, whether that
    /// licence has expired (or its data limit is spent), the configuration whose logger records
    /// failures outside a migration, and the configuration screens pass to the licensing service.
    /// </summary>
    public class MigratorClientContext
    {
        private static readonly Lazy<MigratorClientContext> current = new Lazy<MigratorClientContext>(() => new MigratorClientContext());

        public static MigratorClientContext Current => current.Value;

        private MigratorClientContext()
        {
            CyrenexBaseConfig = new CyrenexBaseConfig { Logger = new SKLogger(Guid.NewGuid()) };
        }

        /// <summary>The licence granted; null until one is.</summary>
        public LicenseModel LicenseInfo { get; set; }

        public bool IsLicenseExpired { get; set; }

        public CyrenexBaseConfig CyrenexBaseConfig { get; set; }

        public MigrationConfigPackage MigrationConfig { get; set; }
    }
}
