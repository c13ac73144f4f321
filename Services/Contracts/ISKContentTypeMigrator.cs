using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Copies site content types, with the site columns they link, from the run's source web to its destination web.</summary>
    public interface ISKContentTypeMigrator : IDisposable
    {
        Task StartMigrateContentTypes(List<SKContentTypeBase> contentTypes);
    }
}
