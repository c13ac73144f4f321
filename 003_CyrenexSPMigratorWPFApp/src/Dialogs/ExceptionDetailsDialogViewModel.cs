/*
 * View model for a dialog that shows an exception's message. The constructor stores the parent
 * view model's id, chooses the text and logs it. Closing publishes a close message carrying that
 * id and this type through the event aggregator.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class ExceptionDetailsDialogViewModel : MetroDialogViewModel
    {
        private string exceptionMsg;

        private Exception Exception { get; set; }

        public string ExceptionMsg
        {
            get => exceptionMsg;
            set
            {
                exceptionMsg = value;
                NotifyOfPropertyChange(() => ExceptionMsg);
            }
        }

        private IEventAggregator EventAggregator { get; set; }

        public ExceptionDetailsDialogViewModel(IEventAggregator eventAggregator, Guid parentVmId, Exception exception, string exceptionMsg = "")
        {
            ParentId = parentVmId;
            EventAggregator = eventAggregator;
            Exception = exception;
            // A null or empty custom message falls back to exception.Message; in that case a null
            // exception throws.
            ExceptionMsg = string.IsNullOrEmpty(exceptionMsg) ? exception.Message : exceptionMsg;
            SKLogger.Log(message: "\n ExceptionDetailsDialogViewModel() " + ExceptionMsg);
        }

        public void CloseDialogMessage()
        {
            // Published on the UI thread.
            EventAggregator.PublishOnUIThread(new CloseDialogMessage(ParentId, GetType()));
        }
    }
}
