/*
 * Content-type migrator implementing ISCContentTypeMigrator with only a parameterless constructor;
 * unlike the list and content migrators, it neither derives from SKMigratorBase nor receives an
 * IMigrationBaseFactory.
 */
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using System.Collections.Concurrent;
using Cyrenex.SPMigrator.Helper;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public class SCContentTypeMigrator : ISCContentTypeMigrator
    {
        public SCContentTypeMigrator() { }
    }
}
