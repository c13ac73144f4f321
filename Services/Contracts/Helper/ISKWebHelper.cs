using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>Reading the webs of a source site.</summary>
    public interface ISKWebHelper : IDisposable
    {
        /// <summary>The web at exactly this URL, or null.</summary>
        Task<SKWeb> GetWebByUrl(Connection connection, string webUrl);

        /// <summary>The direct sub-webs of the web at webUrl, as tree resources.</summary>
        Task<List<Resource>> GetWebs(Connection connection, string webUrl);
    }
}
