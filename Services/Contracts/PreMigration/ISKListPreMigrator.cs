using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.PreMigration
{
    /// <summary>Checks, before a list copy, what would happen to each selected list or library; nothing is written.</summary>
    public interface ISKListPreMigrator : IDisposable
    {
        Task ListsPreMigrationCheck(List<Resource> sourceLists);
    }
}
