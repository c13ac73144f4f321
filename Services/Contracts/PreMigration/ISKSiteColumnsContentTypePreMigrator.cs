using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.PreMigration
{
    /// <summary>Checks, before a site column or content type copy, what would happen to each selected one; nothing is written.</summary>
    public interface ISKSiteColumnsContentTypePreMigrator : IDisposable
    {
        Task StartPreMigrationForSiteColumns(List<SKField> fields);

        Task StartPreMigrationForContentTypes(List<SKContentTypeBase> contentTypes);
    }
}
