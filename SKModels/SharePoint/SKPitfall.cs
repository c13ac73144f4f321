namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// What on a target list may send mails while content is migrated into it: its email
    /// notifications (alerts), its event receivers and its workflows.
    /// </summary>
    public class SKPitfall
    {
        public bool IsEmailNotificationEnabled { get; set; }

        public bool IsEventRecieverEnabled { get; set; }

        public bool IsWorkflowEnabled { get; set; }
    }
}
