using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.PostMigration
{
    /// <summary>Checks, after a workflow copy, that each selected workflow stands in the destination as in the source.</summary>
    public interface ISKWorkflowPostMigrator : IDisposable
    {
        Task StartWorkflowsPostCheck(List<SKWorkFlow> workflows, string sourceSiteUrl, string destinationSiteUrl);
    }
}
