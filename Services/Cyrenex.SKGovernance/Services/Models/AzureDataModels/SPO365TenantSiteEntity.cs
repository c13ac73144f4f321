using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>A site collection's row of a data-collection run as the Azure table keeps it; read as an SPO365TenantSite.</summary>
    public class SPO365TenantSiteEntity : TableEntity
    {
        public Guid SiteId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string WebTitle { get; set; }
        public string Template { get; set; }
        public long StorageUsed { get; set; }
        public int WebsCount { get; set; }
        public int ListsCount { get; set; }
        public int LibraryCount { get; set; }
        public int ItemsCount { get; set; }
        public int FilesCount { get; set; }
        public DateTime TimeCreated { get; set; }
        public DateTime LastContentModifiedDate { get; set; }
    }
}
