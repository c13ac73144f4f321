using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Copies InfoPath forms: chosen form items of a form library, or whole form libraries.</summary>
    public interface ISKInfoPathFormDataMigrator : IDisposable
    {
        Task StartInfoPathFormsDataMigration(List<string> itemIds, Resource srcList, Resource destList,
            string srcSiteUrl, string destSiteUrl, SharePointSiteObject nodeType, string srcViewId);

        Task StartInfoPathLibrariesMigration(List<Resource> formLibraries);
    }
}
