using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>What a list export to Excel reads besides the rows: the items' attachments.</summary>
    public interface ISKListToExcelHelper : IDisposable
    {
        /// <summary>The attachments of the items with these ids, with their server-relative URLs.</summary>
        List<SKAttachment> GetAttachmentsInfo(Connection connection, string siteUrl, SKListOrLibrary list, List<int> itemIds);
    }
}
