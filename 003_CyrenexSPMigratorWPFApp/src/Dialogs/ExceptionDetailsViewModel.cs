/*
 * Dialog view model that shows an exception's text, logs it through SKLogger when built, and asks
 * its parent to close it by publishing a CloseDialogMessage.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class ExceptionDetailsViewModel : DialogBase
    {
        private Exception Exception { get; set; }

        private string exceptionMsg;

        public string ExceptionMsg
        {
            get { return exceptionMsg; }
            set { exceptionMsg = value; NotifyOfPropertyChange(() => ExceptionMsg); }
        }

        /// <summary>
        /// Private property that hides the base class's EventAggregator; CloseDialogMessage
        /// publishes through this one.
        /// </summary>
        private IEventAggregator EventAggregator { get; set; }

        public ExceptionDetailsViewModel(IEventAggregator eventAggregator, Guid parentVmId, Exception exception, string exceptionMsg = "")
        {
            ParentViewModelId = parentVmId;
            EventAggregator = eventAggregator;

            Exception = exception;
            // A null or empty exceptionMsg falls back to exception.Message, so exception must be
            // non-null in that case.
            ExceptionMsg = string.IsNullOrEmpty(exceptionMsg) ? exception.Message : exceptionMsg;
            SKLogger.Log(null, "\n ExceptionDetailsViewModel() " + ExceptionMsg);
        }

        public void CloseDialogMessage()
        {
            // The message carries the parent id and this dialog's runtime type and is published on
            // the UI thread.
            EventAggregator.PublishOnUIThread(new CloseDialogMessage(ParentViewModelId, GetType()));
        }
    }
}
