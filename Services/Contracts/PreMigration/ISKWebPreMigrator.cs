using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.PreMigration
{
    /// <summary>Checks, before a web copy, what would happen to each selected web; nothing is written.</summary>
    public interface ISKWebPreMigrator : IDisposable
    {
        Task StartWebsPreMigration(List<Resource> sourceWebs);
    }
}
