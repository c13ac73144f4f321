using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.PostMigration
{
    /// <summary>Checks, after a list copy, that each source list has its copy in the run's destination web.</summary>
    public interface ISKListPostMigrator : IDisposable
    {
        /// <summary>
        /// Reports each list of the run's source web (CurrentSourceWeb): failed when the
        /// destination web has no list at its URL, a warning when the item counts differ,
        /// successful otherwise.
        /// </summary>
        Task StartPostMigrationCheckForLists(List<Resource> sourceLists);
    }
}
