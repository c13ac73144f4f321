using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services
{
    /// <summary>Sets the values of a bulk edit template on the chosen items of a list.</summary>
    public interface ISKBulkUpdateMetadata : IDisposable
    {
        Task StartBulkUpdate(List<string> itemIds, Resource list, string siteUrl, string viewId, SKBulkUpdateTemplate template);
    }
}
