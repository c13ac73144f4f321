namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A Teams chat of the destination tenant; a group chat is found by its topic.</summary>
    public class SKChat
    {
        public string Id { get; set; }
        public string Topic { get; set; }
        /// <summary>One-on-one or group chat.</summary>
        public ChatType ChatType { get; set; }
    }
}
