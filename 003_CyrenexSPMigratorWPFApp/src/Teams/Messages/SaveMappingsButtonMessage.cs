namespace Cyrenex.SPMigrator.WPF.App.Teams.Messages
{
    /// <summary>
    /// Sent by a mapping control when its mappings are checked: tells the mappings step whether any
    /// of them is in error, so it can hold back its Save/Next button.
    /// </summary>
    public class SaveMappingsButtonMessage
    {
        public bool HasErrors { get; set; }
    }
}
