using System;

namespace Cyrenex.SPMigrator.SKModels.MessageType
{
    /// <summary>
    /// The user chose to go on with an operation a warning dialog paused (e.g. the target list may
    /// send mails); it names the view that opened the dialog.
    /// </summary>
    public class ContinueOperationMessage
    {
        public ContinueOperationMessage(Guid viewModelId)
        {
            ViewModelId = viewModelId;
        }

        public Guid ViewModelId { get; }
    }
}
