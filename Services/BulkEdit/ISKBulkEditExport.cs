using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services
{
    /// <summary>Writes list items' values (ID and the template's columns) to a sheet; false when the file was not written.</summary>
    public interface ISKBulkEditExport : IDisposable
    {
        Task<bool> StartBulkEditExport(List<string> itemIds, Resource list, string siteUrl, string viewId, SKBulkUpdateTemplate template, string filePath);
    }
}
