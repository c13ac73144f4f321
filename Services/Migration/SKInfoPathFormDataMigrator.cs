using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Copies InfoPath forms. A form is a file (its XML) of a form library, so the chosen forms go
    /// through the content copy (kept with their columns and stamps; an existing form is replaced),
    /// and a whole form library through the list copy (the library, its columns, then every form).
    /// </summary>
    public class SKInfoPathFormDataMigrator : SKMigratorBase, ISKInfoPathFormDataMigrator
    {
        public SKInfoPathFormDataMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task StartInfoPathFormsDataMigration(List<string> itemIds, Resource srcList, Resource destList,
            string srcSiteUrl, string destSiteUrl, SharePointSiteObject nodeType, string srcViewId)
        {
            using (var contentMigrator = MigrationBaseFactory.GetInstance<ISKContentMigrator>())
                await contentMigrator.StartContentMigration(itemIds, null, srcList, destList, srcSiteUrl, destSiteUrl, nodeType, srcViewId);
        }

        public async Task StartInfoPathLibrariesMigration(List<Resource> formLibraries)
        {
            using (var listMigrator = MigrationBaseFactory.GetInstance<ISKListMigrator>())
                await listMigrator.StartListMigration(formLibraries);
        }
    }
}
