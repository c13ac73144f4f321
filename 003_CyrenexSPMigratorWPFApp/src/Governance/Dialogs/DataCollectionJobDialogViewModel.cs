/*
 * Hosts a DataCollectionJobViewModel inside a dialog and closes the dialog when a matching
 * CloseDialogMessage arrives through the event aggregator. The IsEditView flag picks the popup
 * title.
 */
using Cyrenex.SKGovernance.Services.Factory;
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.SKModels;
using System;
using Cyrenex.SPMigrator.WPF.App.Dialogs;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    public class DataCollectionJobDialogViewModel: DialogBase, IHandle<CloseDialogMessage>
    {
        private bool isEditView;
        private DataCollectionJobViewModel dataCollectionJobViewModel;
        /// <summary>
        /// Setting this flag replaces the title set in the constructor, so it must be set after
        /// construction to show "Edit Job".
        /// </summary>
        public bool IsEditView
        {
            get => isEditView;
            set
            {
                isEditView = value;
                if(value)
                {
                    PopupTitle = "Edit Job";
                }
                else
                {
                    PopupTitle = "Create Job";
                }
                NotifyOfPropertyChange(() => IsEditView);
            }
        }
        public DataCollectionJobViewModel DataCollectionJobViewModel
        {
            get => dataCollectionJobViewModel;
            set {
                dataCollectionJobViewModel = value;
                NotifyOfPropertyChange(() => DataCollectionJobViewModel);
            }
        }
        public DataCollectionJobDialogViewModel(IGovernanceBaseFactory governanceBaseFactory,
            IEventAggregator eventAggregator,IMetroDialogManager dialogManager,Guid parentId):base()
        {
            PopupTitle = "Create Job";
            // The dialog's own ViewModelId is handed to the inner view model, which is the id that
            // Handle compares incoming messages against.
            DataCollectionJobViewModel = new DataCollectionJobViewModel(governanceBaseFactory, eventAggregator, dialogManager, base.ViewModelId);
            EventAggregator = eventAggregator;
            // The subscription means every published CloseDialogMessage reaches Handle, so Handle
            // must filter out messages meant for other dialogs.
            EventAggregator.Subscribe(this);
        }
        public void Handle(CloseDialogMessage message)
        {
            // The message is acted on only if both its id and its dialog type match. Messages from
            // other dialogs, or of another DialogType, are ignored.
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(DataCollectionJobViewModel))
                {
                    // The message data is passed on to Proceed, along with a null second argument.
                    Proceed(message.Data, null);
                }
            }
        }
    }
}
