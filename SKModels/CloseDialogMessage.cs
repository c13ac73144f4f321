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
    }
}
