using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.PreMigration
{
    /// <summary>Checks, before a workflow copy, what would happen to each selected workflow; nothing is written.</summary>
    public interface ISKWorkflowPreMigrator : IDisposable
    {
        Task StartWorkflowsPreCheck(List<SKWorkFlow> workflows, string sourceSiteUrl, string destinationSiteUrl);
    }
}
