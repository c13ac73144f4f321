using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>A user's governance preference as the Azure table keeps it: PartitionKey the user's login name, RowKey the preference id, the connection type as its int value.</summary>
    public class UserPreferenceModel : TableEntity
    {
        public int ConenctionType { get; set; }
        public string SiteUrl { get; set; }
        public string TenantId { get; set; }
        public bool CanShowJobPopup { get; set; }
    }
}
