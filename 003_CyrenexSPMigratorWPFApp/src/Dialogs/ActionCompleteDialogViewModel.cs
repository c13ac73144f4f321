/*
 * View model for a completion dialog that holds a title and message for display; one constructor
 * builds fixed connection-saved text from the save mode, and the other takes both strings as
 * given.
 */
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class ActionCompleteDialogViewModel : DialogBase
    {
        public string CompletionTitle { get; set; }
        public string CompletionMessage { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionCompleteDialogViewModel"/> class.
        /// </summary>
        public ActionCompleteDialogViewModel(ConnectionSaveMode connectionSaveMode)
        {
            // Only ConnectionSaveMode.Create reads "added"; every other mode reads "updated".
            CompletionTitle = "The Connection was " + (connectionSaveMode == ConnectionSaveMode.Create ? "added" : "updated") + " successfully";
            CompletionMessage = "Find the newly added connection in Connect to Site or in Connection Manager";
        }

        public ActionCompleteDialogViewModel(string title, string descriptionMsg)
        {
            CompletionTitle = title;
            CompletionMessage = descriptionMsg;
        }
    }
}
