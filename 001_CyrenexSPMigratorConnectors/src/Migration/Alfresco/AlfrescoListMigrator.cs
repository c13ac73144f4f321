/*
 * Alfresco-specific list migrator layered on SCListMigrator, passing the migration factory to the
 * base so inherited list creation and reporting work unchanged. The parameterless MigrateLibrary
 * and MigrateList here are new members. MigrateList does not replace the base
 * MigrateList(SCListOrLibrary, string, bool), so calls with those arguments still reach the base
 * implementation.
 */
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts.Alfresco;
using Cyrenex.SPMigrator.Connectors.Migration;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Connectors.Migration.Alfresco
{
    public class AlfrescoListMigrator : SCListMigrator
    {
        #region Constructors
        public AlfrescoListMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {

        }
        #endregion Constructors


        #region Migration Helper Methods

        public async Task MigrateLibrary()
        {
        }

        public async Task MigrateList()
        {

        }

        #endregion
    }
}
