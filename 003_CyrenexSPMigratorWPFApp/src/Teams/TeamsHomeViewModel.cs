/*
 * Drives the Teams home tab. It turns the licence's package ids into one flag per module and, on
 * user commands, asks the Teams items conductor to open the matching migration wizard. The flags
 * are set from the stored licence in the constructor, and again each time a LicenseModel arrives
 * through the event aggregator. The Add methods check their flag before delegating. The conductor
 * is only fetched in OnActivate, so the Add methods and OpenRecentHistoryItem need the view to
 * have been activated first. Activation also tries to show the Teams intro dialog, at most once
 * per instance.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams.Dialogs;
using System;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Teams
{
    public class TeamsHomeViewModel : BaseMigrationHomeViewModel, IHandle<LicenseModel>
    {
        #region Properties
        [Obsolete("This feature had been discontinued from v7.4.0 onwards.")]
        private bool isSPToTeamsActive = false;

        /// <summary>
        /// User gets a tool tip on what you can do in this tab.
        /// </summary>
        public string TabToolTip { get; }

        /// <summary>
        /// Current migration status - Not_Started, In_Progress, Completed
        /// </summary>
        public MigrationStatus MigrationStatus { get; set; }

        /// <summary>
        /// Stays null until OnActivate resolves it. Every AddTab method and OpenRecentHistoryItem
        /// dereferences it.
        /// </summary>
        private TeamsItemsViewModel _teamsItemsViewModel;

        [Obsolete("This feature had been discontinued from v7.4.0 onwards.")]
        public bool IsSPToTeamsActive
        {
            // The getter returns false whatever the setter stored, so AddTabItemSPToTeams always
            // returns before opening anything.
            get { return false; }
            set
            {
                isSPToTeamsActive = value;
                NotifyOfPropertyChange(() => IsSPToTeamsActive);
            }
        }

        private bool isFSToTeamsActive;
        public bool IsFSToTeamsActive
        {
            get { return isFSToTeamsActive; }
            set
            {
                isFSToTeamsActive = value;
                NotifyOfPropertyChange(() => IsFSToTeamsActive);
            }
        }

        private bool isTeamsToTeamsActive;
        public bool IsTeamsToTeamsActive
        {
            get { return isTeamsToTeamsActive; }
            set
            {
                isTeamsToTeamsActive = value;
                NotifyOfPropertyChange(() => IsTeamsToTeamsActive);
            }
        }

        private bool isSlackToTeamsActive;
        public bool IsSlackToTeamsActive
        {
            get { return isSlackToTeamsActive; }
            set
            {
                isSlackToTeamsActive = value;
                NotifyOfPropertyChange(() => IsSlackToTeamsActive);
            }
        }

        private bool isSlackUserMessagesActive;
        public bool IsSlackUserMessagesActive
        {
            get { return isSlackUserMessagesActive; }
            set
            {
                isSlackUserMessagesActive = value;
                NotifyOfPropertyChange(() => IsSlackUserMessagesActive);
            }
        }

        private bool isSlackPrivateChannelsActive;
        public bool IsSlackPrivateChannelsActive
        {
            get { return isSlackPrivateChannelsActive; }
            set
            {
                isSlackPrivateChannelsActive = value;
                NotifyOfPropertyChange(() => IsSlackPrivateChannelsActive);
            }
        }

        private bool isCloudToTeamsActive;
        public bool IsCloudToTeamsActive
        {
            get { return isCloudToTeamsActive; }
            set
            {
                isCloudToTeamsActive = value;
                NotifyOfPropertyChange(() => IsCloudToTeamsActive);
            }
        }


        /// <summary>
        /// Set once and never cleared, so the intro dialog can open at most once for the life of
        /// this instance.
        /// </summary>
        private bool _isIntroDialogOpened { get; set; }

        #endregion
        private IMetroDialogManager _metroDialogManager { get; set; }

        public TeamsHomeViewModel(IMigrationHistoryManager migrationHistoryManager, IEventAggregator eventAggregator, IMetroDialogManager metroDialogManager) : base(migrationHistoryManager, eventAggregator)
        {
            // Assigned before the licence is read, because the rest of the class uses it for modal
            // popups.
            _metroDialogManager = metroDialogManager;
            // The licence is published at start, before this home exists: take the stored one.
            Handle(MigratorClientContext.Current.LicenseInfo);
        }  

        /// <summary>
        /// The dialog opens only when CanShowTeamsIntroDialog returns true and it has not opened
        /// already.
        /// </summary>
        public async void ShowIntroDialog()
        {
            // A new dialog view model is built on every call. Only the _isIntroDialogOpened flag
            // carries over between calls.
            TeamsIntroDialogViewModel teamsIntroDialog = new TeamsIntroDialogViewModel();
            var canShowIntro = await teamsIntroDialog.CanShowTeamsIntroDialog();
            if (canShowIntro && !_isIntroDialogOpened)
            {
                // The flag is set before awaiting the popup, so a second activation while the
                // dialog is still open does not show another one.
                _isIntroDialogOpened = true;
                var result = await _metroDialogManager.ShowModalPopup(teamsIntroDialog, this);
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Resolved from the container on each activation, before the intro dialog is
            // attempted.
            _teamsItemsViewModel = this.GetInstance<TeamsItemsViewModel>();
            ShowIntroDialog();
        }
        public void AddTabItemSPToTeams()
        {
            if (IsSPToTeamsActive == false)
                return;
            _teamsItemsViewModel.AddItemSPToTeams();
        }

        public void AddTabItemFSToTeams()
        {
            _teamsItemsViewModel.AddItemFSToTeams();
        }

        public void AddTabItemTeamsToTeams()
        {
            if (IsTeamsToTeamsActive == false)
                return;
            _teamsItemsViewModel.AddItemTeamsToTeams();
        }

        public void AddTabItemSlackToTeams()
        {
            if (IsSlackToTeamsActive == false)
                return;
            // Both Slack sub-feature flags are passed on, so the Slack home the conductor opens
            // knows which extra sections the licence allows.
            _teamsItemsViewModel.AddItemSlackToTeams(IsSlackUserMessagesActive, isSlackPrivateChannelsActive);
        }

        public void AddTabCloudToTeams()
        {
        }

        /// <summary>
        /// The report is handed to the conductor, which opens a tab showing that earlier session's
        /// details.
        /// </summary>
        public void OpenRecentHistoryItem(MigrationSessionReport item)
        {
            _teamsItemsViewModel.AddItemPreMigrationSessionDetails(item);
        }

        /// <summary>
        /// Triggered from license module
        /// Checks and toggles the module enable features.
        /// if it contains respective packageid from license, respective module will be enabled otherwise disabled.
        /// </summary>
        public void Handle(LicenseModel message)
        {
            // A null message or a null package list leaves every flag as it was, and
            // IsPollingCompleted is not set either.
            if (message?.Packages != null)
            {
                // SharePoint to Microsoft Teams
                IsSPToTeamsActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.SPToTeams && message.Packages.Contains(s.Id));

                // Microsoft Teams to Microsoft Teams
                IsTeamsToTeamsActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.TeamsToTeams && message.Packages.Contains(s.Id));

                // SLACK to Microsoft Teams
                IsSlackToTeamsActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.SlackToTeams && message.Packages.Contains(s.Id));
                IsSlackToTeamsActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.SlackToTeams && message.Packages.Contains(s.Id));
                // Each flag becomes true when any known package of that module has its Id in the
                // licence's list. For example, if the licence lists the Id of the
                // SlackUserMessages package, IsSlackUserMessagesActive becomes true.
                IsSlackUserMessagesActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.SlackUserMessages && message.Packages.Contains(s.Id));
                IsSlackPrivateChannelsActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.SlackPrivateChannels && message.Packages.Contains(s.Id));

                // File System to Microsoft Teams
                IsFSToTeamsActive = false;

                // This is set only after a licence with a package list has been applied, marking
                // the licence check as finished for the base view.
                IsPollingCompleted = true;
            }
        }       

        /// <summary>
        /// Clears only the file-system and SharePoint flags. The Teams and Slack flags keep their
        /// licence values.
        /// </summary>
        public void Handle(ResetPackageMessage message)
        {
            // Turning off the modules.
            IsFSToTeamsActive = IsSPToTeamsActive = false;
        }
    }
}
