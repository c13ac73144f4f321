using System;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>A failure inside a screen (ViewModelId) or one of its explorers and dialogs, for the screen to show.</summary>
    public class ExceptionPublishMessage
    {
        public ExceptionPublishMessage()
        {
        }

        public ExceptionPublishMessage(Exception exception, Guid viewModelId)
        {
            Exception = exception;
            ExceptionMsg = exception?.Message;
            ViewModelId = viewModelId;
        }

        public Guid ViewModelId { get; set; }
        public Exception Exception { get; set; }
        /// <summary>The text shown; the exception's message unless the sender words it.</summary>
        public string ExceptionMsg { get; set; }
    }
}
