using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.IServices
{
    /// <summary>Reads a SharePoint site's schema asynchronously (the Teams mapping steps).</summary>
    public interface ISPContentService
    {
        /// <summary>The content types of the web's list with the given id (or, failing that, title).</summary>
        Task<List<SKContentTypeBase>> GetListContentTypes(Guid listId, string listTitle);
    }
}
