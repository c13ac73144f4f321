using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Copies workflow associations from a source site to a destination site.</summary>
    public interface ISKWorkFlowMigrator : IDisposable
    {
        /// <summary>Associates each workflow with the destination's list of the same title (or the destination web, for a reusable one), one report row a workflow.</summary>
        Task StartWorkflowMigration(List<SKWorkFlow> workflows, string sourceSiteUrl, string destinationSiteUrl);
    }
}
