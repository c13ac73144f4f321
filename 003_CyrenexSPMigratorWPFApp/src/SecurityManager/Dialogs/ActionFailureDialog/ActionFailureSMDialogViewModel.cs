/*
 * View model for the Security Manager action-failure dialog, holding the title and message taken
 * from an exception event.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using System;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ActionFailureDialog
{
    public class ActionFailureSMDialogViewModel : DialogBase
    {

        public string FailureTitle { get; set; }
        public string FailureMessage { get; set; }
        /// <summary>
        /// Stores the aggregator and the parent view model's id on the dialog base, then copies the
        /// message and title out of the event args; e must not be null.
        /// </summary>
        public ActionFailureSMDialogViewModel(IEventAggregator eventAggregator, Guid parentVmId, GenericExceptionEventArgs e)
        {
            this.EventAggregator = eventAggregator;
            this.ParentViewModelId = parentVmId;
            FailureMessage = e.Message;
            FailureTitle = e.Title;
        }
    }
}
