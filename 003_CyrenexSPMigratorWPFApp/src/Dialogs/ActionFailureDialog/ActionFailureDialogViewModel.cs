using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog
{
    /// <summary>
    /// Shown over a screen (ParentViewModelId) when an action failed as a whole: the failure's
    /// title and message. Close hides it.
    /// </summary>
    public class ActionFailureDialogViewModel : DialogBase
    {
        public ActionFailureDialogViewModel(IEventAggregator eventAggregator, Guid parentVmId, GenericExceptionEventArgs e)
        {
            EventAggregator = eventAggregator;
            ParentViewModelId = parentVmId;
            FailureTitle = string.IsNullOrEmpty(e?.Title) ? "Action failed" : e.Title;
            FailureMessage = e?.Message;
        }

        public string FailureTitle { get; }

        public string FailureMessage { get; }

        /// <summary>Hides the dialog: the parent screen drops it on the CloseDialogMessage.</summary>
        public override void Close()
        {
            EventAggregator?.PublishOnUIThread(new CloseDialogMessage(ParentViewModelId, GetType()));
        }
    }
}
