using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>A site user's row of a data-collection run as the Azure table keeps it; read as an SMUser.</summary>
    public class SMUserEntity : TableEntity
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string LoginName { get; set; }
        public string Email { get; set; }
        public bool IsExternal { get; set; }
        public bool IsSiteAdmin { get; set; }
        public string SiteCollectionUrl { get; set; }
    }
}
