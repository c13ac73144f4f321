/*
 * Builds the warning shown before migrating into a target list that has email notifications, event
 * receivers or workflows enabled. The constructor stores the pitfall flags and the parent view
 * model's id. It then picks one fixed Conclusion sentence naming exactly the flags that are set.
 * Continue passes a ContinueOperationMessage carrying that parent id to the base class's Proceed.
 */
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.EmailNotificationDialog
{
    public class EmailNotificationDialogViewModel : DialogBase
    {
        private string conclusion;
        public string Conclusion
        {
            get
            {
                return conclusion;
            }
            set
            {
                conclusion = value;
                NotifyOfPropertyChange(() => Conclusion);
            }
        }

        private SKPitfall sKPitfall;
        public SKPitfall SKPitfall
        {
            get
            {
                return sKPitfall;
            }
            set
            {
                sKPitfall = value;
                NotifyOfPropertyChange(() => SKPitfall);
            }
        }
        public EmailNotificationDialogViewModel(SKPitfall skPitfall, Guid parentId)
        {
            SKPitfall = skPitfall;
            ParentViewModelId = parentId;

            // The tests run from all three flags, through each pair, to each single flag, and the
            // first match wins. For example, email and workflow set with receivers off fails the
            // first two tests and takes the third. With no flag set, Conclusion stays null. A null
            // skPitfall throws NullReferenceException at this first test.
            if (SKPitfall.IsEmailNotificationEnabled && SKPitfall.IsEventRecieverEnabled && SKPitfall.IsWorkflowEnabled)
            {
                this.Conclusion = "The Email Notifications, Event receivers and Workflows are enabled on the target list, data migration may trigger emails. Do you want to continue?";
            }
            else if (SKPitfall.IsEmailNotificationEnabled && SKPitfall.IsEventRecieverEnabled)
            {
                this.Conclusion = "The Email Notifications, Event receivers are enabled on the target list, data migration may trigger emails. Do you want to continue?";
            }
            else if (SKPitfall.IsEmailNotificationEnabled && SKPitfall.IsWorkflowEnabled)
            {
                this.Conclusion = "The Email Notifications, Workflows are enabled on the target list, data migration may trigger emails. Do you want to continue?";
            }
            else if (SKPitfall.IsEventRecieverEnabled && SKPitfall.IsWorkflowEnabled)
            {
                this.Conclusion = "The Event receivers, Workflows are enabled on the target list, data migration may trigger emails. Do you want to continue?";
            }
            else if (SKPitfall.IsEmailNotificationEnabled)
            {
                this.Conclusion = "The Email Notifications are enabled on the target list, data migration may trigger emails. Do you want to continue?";
            }
            else if (SKPitfall.IsEventRecieverEnabled)
            {
                this.Conclusion = "The Event receivers are enabled on the target list, data migration may trigger emails. Do you want to continue?";
            }
            else if (SKPitfall.IsWorkflowEnabled)
            {
                this.Conclusion = "The Workflows are enabled on the target list, data migration may trigger emails. Do you want to continue?";
            }
        }

        /// <summary>
        /// The message is built from ParentViewModelId, so it names the view model that opened this
        /// dialog.
        /// </summary>
        public void Continue()
        {
            this.Proceed(new ContinueOperationMessage(ParentViewModelId), null);
        }
    }
}
