using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>
    /// Copies lists and libraries of the run's source web (MigrationConfig.CurrentSourceWeb) into
    /// its destination web (CurrentDestinationWeb): the list, its columns and its content.
    /// </summary>
    public interface ISKListMigrator : IDisposable
    {
        /// <summary>Copies the lists the explorer selected (Resource.ID is the list id).</summary>
        Task StartListMigration(List<Resource> sourceLists);

        /// <summary>Copies the lists with these ids (a scheduled job keeps ids only).</summary>
        Task StartListMigration(List<string> sourceListIds);

        /// <summary>Copies the lists of a scheduled job (it keeps the lists' ids), as StartListMigration does.</summary>
        Task ScheduleListMigration(List<string> sourceListIds);
    }
}
