using System;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Asks the view model with ViewModelId to close the dialog of type DialogType it shows.
    /// </summary>
    public class CloseDialogMessage
    {
        public CloseDialogMessage(Guid viewModelId, Type dialogType)
        {
            ViewModelId = viewModelId;
            DialogType = dialogType;
        }

        public Guid ViewModelId { get; }

        public Type DialogType { get; }

        /// <summary>What the closing dialog hands back to the view model that showed it, if anything.</summary>
        public object Data { get; set; }
    }
}
