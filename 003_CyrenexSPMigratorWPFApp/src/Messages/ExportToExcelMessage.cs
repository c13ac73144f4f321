using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>A screen (ViewModelId) is asked to export the objects of one kind it shows (e.g. the managed metadata term store) to Excel.</summary>
    public class ExportToExcelMessage
    {
        public Guid ViewModelId { get; set; }
        public SharePointSiteObject SharePointSiteObject { get; set; }
    }
}
