using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.Services.Registration
{
    /// <summary>
    /// Stand-in for the licence server: the server is not rebuilt, so every licence check is
    /// refused. The licence it gives grants no package, so every licensed module stays off.
    /// </summary>
    public class LicensingService : ILicensingService
    {
        public CyrenexBaseConfig MigrationConfig { get; set; }

        public LicenseModel LicenseObject()
        {
            return new LicenseModel { Packages = new List<string>() };
        }
    }
}
