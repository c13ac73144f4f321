using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts.PostMigration
{
    /// <summary>Checks, after a web copy, that each selected web stands in the destination with its lists.</summary>
    public interface IWebPostMigration : IDisposable
    {
        Task StartWebsPostMigration(List<Resource> sourceWebs);
    }
}
