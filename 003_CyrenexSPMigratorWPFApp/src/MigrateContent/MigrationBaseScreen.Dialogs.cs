using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// The dialogs a migration screen shows over itself: the add-connection area its connection
    /// pickers open, the completion dialog at the end of a run and the failure dialog of an action
    /// that failed as a whole. Each is shown by setting its view model and making it visible; the
    /// screen hides it again on the dialog's CloseDialogMessage (the screens' Handle(CloseDialogMessage)).
    /// </summary>
    public partial class MigrationBaseScreen : IHandle<AddConnectionMessage>, IHandle<ExceptionPublishMessage>
    {
        private AddConnectionDialogViewModel addConnectionDialogViewModel;
        private Visibility addConnectionDialogVisibility = Visibility.Collapsed;
        private MigrationCompleteDialogViewModel migrationCompleteDialog;
        private Visibility migrationCompleteDialogVisibility = Visibility.Collapsed;
        private ActionFailureDialogViewModel actionFailureDialogViewModel;
        private Visibility actionFailureDialogVisibility = Visibility.Collapsed;

        public AddConnectionDialogViewModel AddConnectionDialogViewModel
        {
            get => addConnectionDialogViewModel;
            set { addConnectionDialogViewModel = value; NotifyOfPropertyChange(() => AddConnectionDialogViewModel); }
        }

        public Visibility AddConnectionDialogVisibility
        {
            get => addConnectionDialogVisibility;
            set { addConnectionDialogVisibility = value; NotifyOfPropertyChange(() => AddConnectionDialogVisibility); }
        }

        public MigrationCompleteDialogViewModel MigrationCompleteDialog
        {
            get => migrationCompleteDialog;
            set { migrationCompleteDialog = value; NotifyOfPropertyChange(() => MigrationCompleteDialog); }
        }

        public Visibility MigrationCompleteDialogVisibility
        {
            get => migrationCompleteDialogVisibility;
            set { migrationCompleteDialogVisibility = value; NotifyOfPropertyChange(() => MigrationCompleteDialogVisibility); }
        }

        public ActionFailureDialogViewModel ActionFailureDialogViewModel
        {
            get => actionFailureDialogViewModel;
            set { actionFailureDialogViewModel = value; NotifyOfPropertyChange(() => ActionFailureDialogViewModel); }
        }

        public Visibility ActionFailureDialogVisibility
        {
            get => actionFailureDialogVisibility;
            set { actionFailureDialogVisibility = value; NotifyOfPropertyChange(() => ActionFailureDialogVisibility); }
        }

        /// <summary>
        /// A SharePoint connection picker of this screen asked for a new connection: the
        /// add-connection area is shown, started from the address the user typed. The area is made
        /// when the screen has none (the screens drop it when it closes).
        /// </summary>
        public virtual void Handle(AddConnectionMessage message)
        {
            if (message == null || message.ViewModelId != ViewModelId || message.ConnectionType == ConnectionType.Alfresco)
                return;
            if (AddConnectionDialogViewModel == null || AddConnectionDialogViewModel.EventAggregator == null)
            {
                AddConnectionDialogViewModel = new AddConnectionDialogViewModel(EventAggregator, ConnectionManager,
                    TemporaryConnectionManager ?? IoC.Get<ITemporaryConnectionManager>(), ViewModelId, MigrationBaseFactory);
            }
            AddConnectionDialogViewModel.Handle(message);
            AddConnectionDialogVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Tells the user how the run ended, with the report's tallies. canStartPostCheck offers the
        /// post-migration check of the run (a finished copy or migration) from the dialog.
        /// </summary>
        public void ShowMigrationCompletionDialog(ActionType actionType, bool canStartPostCheck = false)
        {
            try
            {
                if (MigrationStatus == MigrationStatus.InProgress)
                    SetMigrationStatusFromConfig();
                MigrationCompleteDialog = new MigrationCompleteDialogViewModel(EventAggregator, ViewModelId, actionType,
                    MigrationStatus, MigrationConfig.Report, canStartPostCheck);
                MigrationCompleteDialogVisibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger?.LogException(ex);
            }
        }

        /// <summary>
        /// A failure in one of this screen's explorers or dialogs (the message carries the screen's
        /// id, or its run's, which is the same): shown in the exception details dialog over the screen.
        /// </summary>
        public void Handle(ExceptionPublishMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
                _ = DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, message.Exception, message.ExceptionMsg), this);
        }

        /// <summary>Tells the user an action failed as a whole, with the failure's title and message.</summary>
        public void ShowActionFailureDialog(GenericExceptionEventArgs e)
        {
            ActionFailureDialogViewModel = new ActionFailureDialogViewModel(EventAggregator, ViewModelId, e);
            ActionFailureDialogVisibility = Visibility.Visible;
        }
    }
}
