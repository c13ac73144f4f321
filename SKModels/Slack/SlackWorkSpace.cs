namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>
    /// A Slack workspace; every string property is null until set.
    /// </summary>
    public class SlackWorkSpace
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Domain { get; set; }
    }
}
