namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// An Azure storage account the program may stage migrations through. One that carries a
    /// SlackAccessKey is the access the Slack chat migration reads its token with.
    /// </summary>
    public class AzureConnection
    {
        public string AccountName { get; set; }
        public string AccountKey { get; set; }
        public string SlackAccessKey { get; set; }
    }
}
