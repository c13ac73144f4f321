using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>A list or library's row of a data-collection run as the Azure table keeps it; read as an SPO365List.</summary>
    public class SPO365ListEntity : TableEntity
    {
        public Guid Id { get; set; }
        public Guid WebId { get; set; }
        public Guid SiteId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsLibrary { get; set; }
        public int ItemCount { get; set; }
        public long Size { get; set; }
    }
}
