/*
 * Contract for asynchronously loading a resource's child resources over a connection, with a
 * migration factory and config package as settable properties. canLoadSites defaults to true when
 * callers omit it.
 */
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase
{
    public interface IResourceExplorerBase
    {
        Task<List<Resource>> LoadChildren(Resource resource, Connection connection, bool canLoadSites = true);
        IMigrationBaseFactory MigrationBaseFactory { get; set; }
        MigrationConfigPackage MigrationConfig { get; set; }
    }
}
