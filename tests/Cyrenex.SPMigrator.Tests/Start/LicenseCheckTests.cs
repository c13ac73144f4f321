using Cyrenex.SPMigrator.Services.Registration;
using Cyrenex.SPMigrator.SKModels;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Start
{
    public class LicenseCheckTests
    {
        [Fact]
        public void RefusedLicenceGrantsNoPackageSoEveryLicensedModuleStaysOff()
        {
            // The licence the start publishes: the shell switches a module on only for a granted package.
            var license = new LicensingService().LicenseObject();

            Assert.NotNull(license.Packages);
            Assert.DoesNotContain(SKConstant.Packages, package => license.Packages.Contains(package.Id));
        }
    }
}
