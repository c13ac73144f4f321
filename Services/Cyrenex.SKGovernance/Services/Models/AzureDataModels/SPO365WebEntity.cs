using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>A web's row of a data-collection run as the Azure table keeps it; read as an SPO365Web.</summary>
    public class SPO365WebEntity : TableEntity
    {
        public Guid Id { get; set; }
        public Guid SiteId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string WebTemplate { get; set; }
        public int ListsCount { get; set; }
        public int LibraryCount { get; set; }
        public int ItemsCount { get; set; }
    }
}
