using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Registration
{
    /// <summary>
    /// The program's licence, as the licence server grants it.
    /// </summary>
    public interface ILicensingService
    {
        /// <summary>The licence in force: the packages it grants decide which modules are on.</summary>
        LicenseModel LicenseObject();

        /// <summary>The configuration (logger) of the screen that asks for the licence.</summary>
        CyrenexBaseConfig MigrationConfig { get; set; }
    }
}
