namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// Asks the section's tab host to show the program's browser at Url (e.g. a sign-in page).
    /// </summary>
    public class OpenCyrenexBroswerMessage
    {
        public string Url { get; set; }
    }
}
