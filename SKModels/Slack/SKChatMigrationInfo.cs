namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A Slack direct chat chosen for migration into a Teams chat.</summary>
    public class SKChatMigrationInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool CanMigrate { get; set; }
    }
}
