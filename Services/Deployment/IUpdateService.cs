using Cyrenex.SPMigrator.SKModels.Deployment;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.Deployment
{
    /// <summary>
    /// Asks the update server whether a release newer than the running program is out.
    /// </summary>
    public interface IUpdateService
    {
        /// <summary>The newer release, or null when the running program is the latest or the server cannot be asked.</summary>
        Task<VersionInfo> GetNewVersionAsync();
    }
}
