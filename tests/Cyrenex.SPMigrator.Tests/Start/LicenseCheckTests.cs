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

        [Fact]
        public void EveryGateHasThePackageItChecks()
        {
            // The modules the Migration, Teams and Slack homes, scheduled jobs and the governance scheduler gate on.
            var gates = new[]
            {
                MigrationModule.SiteObjects, MigrationModule.ContentMigration, MigrationModule.MetadataBulkEdit, MigrationModule.Export,
                MigrationModule.Import, MigrationModule.ImportMetadataInExcel, MigrationModule.ImportFromExcel, MigrationModule.GSuite,
                MigrationModule.Dropbox, MigrationModule.OneDrive, MigrationModule.Box, MigrationModule.Alfresco, MigrationModule.SPToTeams,
                MigrationModule.TeamsToTeams, MigrationModule.SlackToTeams, MigrationModule.SKSlackToTeams, MigrationModule.SKSlackToTeamsPrivateChannel,
                MigrationModule.ExportToFileSystem, MigrationModule.TeamsContentMigration, MigrationModule.FileSystem_Teams, MigrationModule.FileSystemTeams, MigrationModule.MsTeams,
                MigrationModule.GovernanceStateless
            };
            foreach (var gate in gates)
                Assert.Contains(SKConstant.Packages, s => s.Module == gate);
        }
    }
}
