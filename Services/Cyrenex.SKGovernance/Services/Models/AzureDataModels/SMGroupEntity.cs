using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>A SharePoint group's row of a data-collection run as the Azure table keeps it; read as an SMGroup.</summary>
    public class SMGroupEntity : TableEntity
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string OwnerTitle { get; set; }
        public string SiteCollectionUrl { get; set; }
    }
}
