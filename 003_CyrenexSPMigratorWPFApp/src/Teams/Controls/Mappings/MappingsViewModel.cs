/*
 * Runs the mapping step of a Teams migration screen: it builds child view models for
 * users-and-groups and permission-level mappings, and on request for content type, field and file
 * system column mappings. Saved mappings enter through FillSavedMappings (read from MappingsStore
 * under a key built from the source and destination connections) or FillMappingsFromSettings
 * (copied from MigrationConfig), and LoadContent then pushes them into the child view models, once
 * per section. SaveMappings writes the users-and-groups and permission sections that were loaded
 * and publishes the content type and field sections that are shown, and NavigateToNextScreen saves
 * before publishing a NavigationMessage. PermissionMsVisibility must be set before the fill
 * methods run, because they, LoadContent and SaveMappings all skip permission levels unless it is
 * Visible. Most methods catch and log exceptions instead of rethrowing them.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.UsersGroupsMappingDialog;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.ContentTypeMappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.FieldMappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.FileSystemColumnMappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.PermissionLevelMappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.UserMappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings
{
    /// <summary>
    /// Implements IHandle so that a SaveMappingsButtonMessage delivered to it copies its HasErrors
    /// flag onto this screen.
    /// </summary>
    public class MappingsViewModel : BaseWidgetScreen, IHandle<SaveMappingsButtonMessage>
    {
        public IMetroDialogManager DialogManager { get; set; }
        
        public TeamsPermissionLevelMappingsViewModel TeamsPermissionLevelMappingsViewModel { get; set; }
        
        /// <summary>
        /// Child view model for the users-and-groups mappings; LoadContent fills it, and
        /// SaveMappings saves it only after LoadContent has handled that section.
        /// </summary>
        public TeamsUsersGroupsMappingsViewModel UsersGrpsMappingDialogView { get; set; }

        /// <summary>
        /// Permission-level mappings waiting for LoadContent to push them into
        /// TeamsPermissionLevelMappingsViewModel; set by GetSavedPermissionLevelMappings or
        /// FillMappingsFromSettings, and null when nothing was found.
        /// </summary>
        private List<SKPermission> _permisssionLevelMappings;

        /// <summary>
        /// Users-and-groups mappings waiting for LoadContent, filled the same way as the
        /// permission-level list; null when no stored entry exists.
        /// </summary>
        private List<SKPeopleOrGroupInfo> _peopleOrGroupMappings;

        private int selectedTabIndex;

        public int SelectedTabIndex
        {
            get => this.selectedTabIndex;
            // Each tab change starts LoadContent on the thread pool without awaiting it; the load
            // flags mean only the first run per section does any work, and LoadContent logs its
            // own exceptions, so none reach this setter.
            set
            {
                this.selectedTabIndex = value;
                this.NotifyOfPropertyChange(() => this.SelectedTabIndex);
                Task.Run(() => this.LoadContent());
            }
        }

        /// <summary>
        /// Source and destination providers; their Connection objects supply the parts of the
        /// MappingsStore lookup keys.
        /// </summary>
        private ISPDataProvider _srcContentFactory;

        private ISPDataProvider _destContentFactory;

        /// <summary>
        /// One-shot guards that LoadContent sets the first time it handles a section; SaveMappings
        /// saves a section only when its guard is set. Nothing in this class resets them, so later
        /// LoadContent calls do not reapply mappings.
        /// </summary>
        private bool _isLoadedPermissionLevelMs;

        private bool _isLoadedUserAndGroupMs;

        private Visibility permissionMsVisibility;

        /// <summary>
        /// Also acts as the switch for whether permission-level mappings take part: the fill, load
        /// and save methods all skip that section unless this is Visible.
        /// </summary>
        public Visibility PermissionMsVisibility
        {
            get => this.permissionMsVisibility;
            set
            {
                this.permissionMsVisibility = value;
                this.NotifyOfPropertyChange(() => this.PermissionMsVisibility);
            }
        }

        private string headerDescription;

        public string HeaderDescription
        {
            get => this.headerDescription;
            set
            {
                this.headerDescription = value;
                this.NotifyOfPropertyChange(() => this.HeaderDescription);
            }
        }

        public bool _isFromSettings;

        private SlackConnection _slackConnection;


        /// <summary>
        /// These visibilities start Collapsed and are set Visible by the matching Create method
        /// once it has built the child; SaveMappings uses the content type and field ones to decide
        /// what to publish, so a Create call that throws leaves its section out of the save.
        /// </summary>
        private Visibility teamsContentTypeMappingsVisibility = Visibility.Collapsed;

        private TeamsContentTypeMappingsViewModel teamsContentTypeMappingsViewModel;

        private Visibility fieldMappingsVisibility = Visibility.Collapsed;

        private FieldMappingsViewModel fieldMappingsViewModel;

        private Visibility fSMappingsVisibility = Visibility.Collapsed;

        private Visibility previousBtnVisibility = Visibility.Visible;

        public Visibility TeamsContentTypeMappingsVisibility
        {
            get => this.teamsContentTypeMappingsVisibility;
            set
            {
                this.teamsContentTypeMappingsVisibility = value;
                this.NotifyOfPropertyChange(() => this.TeamsContentTypeMappingsVisibility);
            }
        }

        public TeamsContentTypeMappingsViewModel TeamsContentTypeMappingsViewModel
        {
            get => this.teamsContentTypeMappingsViewModel;
            set
            {
                this.teamsContentTypeMappingsViewModel = value;
                this.NotifyOfPropertyChange(() => this.TeamsContentTypeMappingsViewModel);
            }
        }

        public FieldMappingsViewModel FieldMappingsViewModel
        {
            get => this.fieldMappingsViewModel;
            set
            {
                this.fieldMappingsViewModel = value;
                this.NotifyOfPropertyChange(() => this.FieldMappingsViewModel);
            }
        }

        public Visibility FieldMappingsVisibility
        {
            get => this.fieldMappingsVisibility;
            set
            {
                this.fieldMappingsVisibility = value;
                this.NotifyOfPropertyChange(() => this.FieldMappingsVisibility);
            }
        }

        public Visibility FSMappingsVisibility
        {
            get => this.fSMappingsVisibility;
            set
            {
                this.fSMappingsVisibility = value;
                this.NotifyOfPropertyChange(() => this.FSMappingsVisibility);
            }
        }

        public Visibility PreviousBtnVisibility
        {
            get => this.previousBtnVisibility;
            set
            {
                this.previousBtnVisibility = value;
                this.NotifyOfPropertyChange(() => this.PreviousBtnVisibility);
            }
        }

        public bool _isFSMigration;
        private FileSystemColumnMappingsViewModel fileSystemMappingDialog;

        public FileSystemColumnMappingsViewModel FileSystemMappingDialog
        {
            get => this.fileSystemMappingDialog;
            set
            {
                this.fileSystemMappingDialog = value;
                this.NotifyOfPropertyChange(() => this.FileSystemMappingDialog);
            }
        }

        /// <summary>
        /// Both child view models get SkipSaving from isFromSettings. The users-and-groups child
        /// receives parentVmId and the Slack connection, while the permission-level child receives
        /// default(Guid) in that argument position and the file system flag instead.
        /// </summary>
        public MappingsViewModel(Guid parentVmId,
            IEventAggregator eventAggregator,
            ISPDataProvider srcContentFactory,
            ISPDataProvider destContentFactory, 
            IMigrationBaseFactory migrationBaseFactory, 
                                int selectedTabIndex,
                                int nextScreenNumber, bool isFromSettings = false, SlackConnection slackConnection = null, bool isFSMigration = false) :
            base(eventAggregator, migrationBaseFactory, parentVmId)
        {
            _isFromSettings = isFromSettings;
            this.NextScreenNumber = nextScreenNumber;
            this._srcContentFactory = srcContentFactory;
            this._destContentFactory = destContentFactory;                

            this._slackConnection = slackConnection;
            this._isFSMigration = isFSMigration;
            this.UsersGrpsMappingDialogView = new TeamsUsersGroupsMappingsViewModel(eventAggregator, parentVmId, srcContentFactory, destContentFactory, migrationBaseFactory, slackConnection)
            {
                SkipSaving = isFromSettings,
                NextScreenNumber = nextScreenNumber
                
            };

            this.TeamsPermissionLevelMappingsViewModel = new TeamsPermissionLevelMappingsViewModel(eventAggregator, default, srcContentFactory, destContentFactory, migrationBaseFactory, this._isFSMigration);
            this.TeamsPermissionLevelMappingsViewModel.SkipSaving = isFromSettings;
            this.HeaderDescription = "Perform Users & Groups mappings and permission level mappings to handle unresolved users and permission levels at destination.";
        }

        /// <summary>
        /// Replaces any earlier content type child with a new one under a fresh Guid, populates it,
        /// and only then shows it; if construction or population throws, the exception is logged
        /// and the section stays as it was.
        /// </summary>
        public async Task CreateContentTypeMappings(ContentMigrationInputPackage contentMigrationInputPackage)
        {
            try
            {
                this.TeamsContentTypeMappingsViewModel = new TeamsContentTypeMappingsViewModel(this.MigrationBaseFactory, this.EventAggregator, this.ParentViewModelId, Guid.NewGuid(), contentMigrationInputPackage, this.MigrationConfig.MigrationModule);
                await this.TeamsContentTypeMappingsViewModel.PopulateMappings(false);
                this.TeamsContentTypeMappingsVisibility = Visibility.Visible;
            }
            catch(Exception ex)
            {
                ((CyrenexBaseConfig)this.MigrationConfig).Logger.LogException(ex, "");
            }
        }


        /// <summary>
        /// Same pattern for column mappings: the section becomes Visible only after PopulateData
        /// has completed.
        /// </summary>
        public async Task CreateFieldMappings(ContentMigrationInputPackage contentMigrationInputPackage)
        {
            try
            {
                this.FieldMappingsViewModel = new FieldMappingsViewModel(this.MigrationBaseFactory, this.EventAggregator, this.ParentViewModelId, contentMigrationInputPackage, this.MigrationConfig.MigrationModule);
                await this.FieldMappingsViewModel.PopulateData(false);
                this.FieldMappingsVisibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ((CyrenexBaseConfig)this.MigrationConfig).Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Unlike the other two Create methods, no data is loaded here, and SaveMappings does not
        /// publish this section.
        /// </summary>
        public async Task CreateFileSystemMappings(ContentMigrationInputPackage contentMigrationInputPackage)
        {
            try
            {
                // The caller loads it (Initialize) before the step shows.
                this.FileSystemMappingDialog = new FileSystemColumnMappingsViewModel(this.MigrationBaseFactory, this.EventAggregator, this.ParentViewModelId, contentMigrationInputPackage, this.MigrationConfig.MigrationModule);
                this.FSMappingsVisibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ((CyrenexBaseConfig)this.MigrationConfig).Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Reads stored mappings into the private fields for LoadContent to apply; for file system
        /// migrations it reads nothing. Permission levels are read only when that section is
        /// Visible, so PermissionMsVisibility has to be set first.
        /// </summary>
        public async Task FillSavedMappings()
        {
            try
            {
                this.SetBusy(true);
                if (this._isFSMigration)
                {

                }
                else
                {
                    if (this.PermissionMsVisibility == Visibility.Visible)
                        await this.GetSavedPermissionLevelMappings();
                    await this.GetSavedPeopleOrGroupMappings();
                }
            }
            catch (Exception ex)
            {
                ((CyrenexBaseConfig)this.MigrationConfig).Logger.LogException(ex, "");
            }
            finally
            {
                this.SetBusy(false);
            }
        }

        /// <summary>
        /// Alternative to FillSavedMappings that takes the mappings from MigrationConfig instead of
        /// MappingsStore; it does no lookup but still raises and clears the busy flag.
        /// </summary>
        public void FillMappingsFromSettings()
        {
            try
            {
                this.SetBusy(true);

                if (this.PermissionMsVisibility == Visibility.Visible)
                    this._permisssionLevelMappings = this.MigrationConfig.PermisssionLevelMappings;

                this._peopleOrGroupMappings = this.MigrationConfig.PeopleOrGroupMappings;
            }
            catch (Exception ex)
            {
                ((CyrenexBaseConfig)this.MigrationConfig).Logger.LogException(ex, "");
            }
            finally
            {
                this.SetBusy(false);
            }
        }

        /// <summary>
        /// Applies the mappings held in the fields to the child view models, once per section. Call
        /// it after a fill method: if it runs first, the users-and-groups section finds no
        /// mappings, is still marked loaded, and is not tried again.
        /// </summary>
        public async Task LoadContent()
        {
            try
            {
                this.SetBusy(true);
                if (!this._isLoadedUserAndGroupMs)
                {
                    // The flag is set before the null check, so a null list still counts as loaded
                    // and SaveMappings will save whatever the child already holds.
                    this._isLoadedUserAndGroupMs = true;
                    if (this._peopleOrGroupMappings != null)
                    {
                        this.UsersGrpsMappingDialogView.PeopleOrGroupMappings = this._peopleOrGroupMappings;
                        this.UsersGrpsMappingDialogView.MappedUsersOrGroups = new BindableCollection<UsersOrGroupsResource>(this._peopleOrGroupMappings.Select(u => new UsersOrGroupsResource(u)));
                        // Outside the two Slack file modules the first two entries are marked
                        // default, which requires at least two saved mappings; with fewer the
                        // indexer throws, the catch logs it, and the permission-level section
                        // below is skipped for this call.
                        if (this.MigrationConfig.MigrationModule != MigrationModule.SlackToTeamsFileConnect && this.MigrationConfig.MigrationModule != MigrationModule.SlackToTeamsF1)
                        {
                            this.UsersGrpsMappingDialogView.MappedUsersOrGroups[0].IsDefault = true;
                            this.UsersGrpsMappingDialogView.MappedUsersOrGroups[1].IsDefault = true;
                        }
                            
                        // A blank UsersOrGroupsResource is appended after the saved rows, so three
                        // saved mappings give a collection of four items.
                        this.UsersGrpsMappingDialogView.MappedUsersOrGroups.Add(new UsersOrGroupsResource());

                        await this.UsersGrpsMappingDialogView.UpdateMappings();
                    }
                }

                if (!this._isLoadedPermissionLevelMs)
                {                    
                    // Unlike the users-and-groups flag, this one is set only when the section is
                    // Visible, so a later call made after PermissionMsVisibility becomes Visible
                    // still loads it.
                    if (this.PermissionMsVisibility == Visibility.Visible)
                    {
                        this._isLoadedPermissionLevelMs = true;
                        if (this._permisssionLevelMappings == null)
                            await this.TeamsPermissionLevelMappingsViewModel.GetDefaultPermissions(false);

                        // With held mappings, the source list is rebuilt from them and the
                        // destination list is fetched on the thread pool before AddNewPermissions
                        // runs; without them the child falls back to GetDefaultPermissions.
                        if (this._permisssionLevelMappings != null)
                        {
                            this.TeamsPermissionLevelMappingsViewModel.PermissionLevelMappings = this._permisssionLevelMappings;
                            this.TeamsPermissionLevelMappingsViewModel.SourcePermissionLevels = new BindableCollection<PermissionLevelResource>(this.TeamsPermissionLevelMappingsViewModel.PermissionLevelMappings.Select(p => new PermissionLevelResource(p)));
                            this.TeamsPermissionLevelMappingsViewModel.DestinationPermissionLevels = new BindableCollection<PermissionLevelResource>(await Task.Run(() => this.TeamsPermissionLevelMappingsViewModel.GetDestinationPermissions()));
                            await Task.Run(() => this.TeamsPermissionLevelMappingsViewModel.AddNewPermissions());
                        }
                        else
                            await this.TeamsPermissionLevelMappingsViewModel.GetDefaultPermissions(false);
                    }
                }
            }
            catch (Exception ex)
            {
                ((CyrenexBaseConfig)this.MigrationConfig).Logger.LogException(ex, "");
            }
            finally
            {
                this.SetBusy(false);
            }
        }

        /// <summary>
        /// Content type and field mappings are populated first when their lists are null or empty,
        /// so a section that was shown but never filled still publishes data. An exception stops
        /// the remaining sections and is logged, not rethrown.
        /// </summary>
        public async Task SaveMappings()
        {
            try
            {
                this.SetBusy(true);
                if (this._isLoadedPermissionLevelMs && this.PermissionMsVisibility == Visibility.Visible)
                {
                    await Task.Run(() => this.TeamsPermissionLevelMappingsViewModel.Save());
                }

                if (this._isLoadedUserAndGroupMs)
                {
                    await Task.Run(() => this.UsersGrpsMappingDialogView.Save());
                }

                if (this.TeamsContentTypeMappingsVisibility == Visibility.Visible)
                {
                    if (this.TeamsContentTypeMappingsViewModel.SourceContentTypes == null || this.TeamsContentTypeMappingsViewModel.SourceContentTypes.Count == 0)
                    {
                        await this.TeamsContentTypeMappingsViewModel.PopulateMappings(false);
                    }
                    await Task.Run(() => this.TeamsContentTypeMappingsViewModel.PublishMapping());
                }

                if (this.FieldMappingsVisibility == Visibility.Visible)
                {
                    if (this.FieldMappingsViewModel.DestinationColumns == null || this.FieldMappingsViewModel.DestinationColumns.Count == 0)
                    {
                        await this.FieldMappingsViewModel.PopulateData(false);
                    }
                    await Task.Run(() => this.FieldMappingsViewModel.PublishColumnMappings());
                }
            }
            catch (Exception ex)
            {
                ((CyrenexBaseConfig)this.MigrationConfig).Logger.LogException(ex, "");
            }
            finally
            {
                this.SetBusy(false);
            }
        }

        /// <summary>
        /// Looks up permission-level mappings under the key source SiteUrl + '::' + destination
        /// SiteUrl, with no trailing slash added, and both stores the result in the field and
        /// returns it; a missing entry leaves the field null.
        /// </summary>
        private async Task<List<SKPermission>> GetSavedPermissionLevelMappings()
        {
            return await Task.Run(() =>
            {
                var results = MappingsStore.GetSavedMappings<PermissionLevelMappingMessage>(SKConstant.PermissionLevelPath, (_srcContentFactory.Connection.SiteUrl + "::" + _destContentFactory.Connection.SiteUrl));
                return this._permisssionLevelMappings = results?.PermissionMappings;
            });
        }
        /// <summary>
        /// Builds the MappingsStore key for users-and-groups mappings from the migration module,
        /// then loads and stores the list the same way as GetSavedPermissionLevelMappings.
        /// </summary>
        private async Task<List<SKPeopleOrGroupInfo>> GetSavedPeopleOrGroupMappings()
        {
            return await Task.Run(() =>
            {
                // GChatToTeams and FileSystemToTeamsEnv leave this as string.Empty, and the lookup
                // below receives it unchanged.
                var sourceJoinDest = string.Empty;
                switch (MigrationConfig.MigrationModule)
                {

                    case MigrationModule.TeamsChatToTeamsChat:
                    case MigrationModule.TeamsConnectToTeamsConnect:
                        // Teams-to-Teams key: each side's first Microsoft connection DisplayableId
                        // followed by ':' and the Teams web address, the two sides joined by '::'.
                        sourceJoinDest = _srcContentFactory.Connection.MicrosoftConnections.FirstOrDefault().DisplayableId + ":" + "https://teams.microsoft.com" + "::" + _destContentFactory.Connection.MicrosoftConnections.FirstOrDefault().DisplayableId+ ":" + "https://teams.microsoft.com";
                        break;
                    case MigrationModule.FileSystemToTeamsSite:

                        // File system source: the root site URL with a trailing '/' ensured, then
                        // the destination's first Microsoft connection DisplayName (not
                        // DisplayableId) and the Teams address.
                        sourceJoinDest = _srcContentFactory.Connection.RootSiteUrl + (_srcContentFactory.Connection.RootSiteUrl.EndsWith("/") ? "" : "/") + "::" + _destContentFactory.Connection.MicrosoftConnections.FirstOrDefault().DisplayName + ":" + "https://teams.microsoft.com";
                        break;
                    case MigrationModule.SlackToTeamsChat:
                    case MigrationModule.SlackToTeamsConnect:
                        // Slack sources use the workspace Id as the source half, so
                        // _slackConnection must be non-null for these modules.
                        sourceJoinDest = _slackConnection.WorkSpace.Id + "::" + _destContentFactory.Connection.MicrosoftConnections.FirstOrDefault().DisplayableId + ":" + "https://teams.microsoft.com";
                        break;
                    case (MigrationModule.SlackToTeamsFileChat):
                    case (MigrationModule.SlackToTeamsFileConnect):
                    case MigrationModule.SlackToTeamsF1:
                        // The Slack file modules append SKConstant.CyrenexSlackToTeams. Their key
                        // therefore differs from the Slack chat and connect key for the same
                        // workspace and tenant.
                        sourceJoinDest = _slackConnection.WorkSpace.Id + "::" + _destContentFactory.Connection.MicrosoftConnections.FirstOrDefault().DisplayableId + ":" + "https://teams.microsoft.com::" + SKConstant.CyrenexSlackToTeams;
                        break;
                    case MigrationModule.GChatToTeams:
                    case MigrationModule.FileSystemToTeamsEnv:
                        break;
                    default:
                        // Any other module pairs the two root site URLs, each with a trailing '/'
                        // ensured: roots 'A' and 'B/' give the key 'A/::B/'.
                        sourceJoinDest = _srcContentFactory.Connection.RootSiteUrl + (_srcContentFactory.Connection.RootSiteUrl.EndsWith("/") ? "" : "/") + "::" + _destContentFactory.Connection.RootSiteUrl + (_destContentFactory.Connection.RootSiteUrl.EndsWith("/") ? "" : "/");
                        break;
                }
                var results = MappingsStore.GetSavedMappings<UsersOrGroupsMappingMessage>(SKConstant.UsersOrGroupsPath, sourceJoinDest);
                return this._peopleOrGroupMappings = results?.UserOrGroupMappings;
            });
        }

        /// <summary>
        /// Because SaveMappings catches and logs its own exceptions, the NavigationMessage is
        /// published even when a save failed. Being async void, it cannot be awaited by its caller.
        /// </summary>
        public async void NavigateToNextScreen()
        {
            await SaveMappings();
            this.EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = this.NextScreenNumber, ViewModelId = this.ParentViewModelId });
        }

        public void Handle(SaveMappingsButtonMessage message)
        {
            // Copies the error state carried by the message onto this screen's HasErrors.
            this.HasErrors = message.HasErrors;
        }

        /// <summary>
        /// Busy state is reported through the event aggregator, keyed by ParentViewModelId, rather
        /// than held here; publishing on the UI thread lets thread-pool callers such as LoadContent
        /// report it. Every caller in this class clears it in a finally block.
        /// </summary>
        protected void SetBusy(bool isBusy)
        {
            this.EventAggregator.PublishOnUIThread(new BusyMessage() { ViewModelId = ParentViewModelId, IsBusy = isBusy });
        }
    }
}
