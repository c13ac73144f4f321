/*
 * Drives a wizard that migrates files and folders picked on the local disk into a team's document
 * library, either at once or as a scheduled job. Every move goes through NavigateToScreen. It
 * marks the wizard step, builds most step view models only on their first visit, and records the
 * screen in CurrentScreenNumber. ResetTeamValuesMessage nulls the view models after an earlier
 * screen so they are rebuilt. With no folder picked, the configuration step is dropped and
 * navigation shifts step numbers to match. The connection, library and rows gathered along the way
 * feed either the immediate import or the serialized scheduled item.
 */
using Autofac;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using FluentValidation.Results;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.FileSystem;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.FileSystemConfigExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamResourceExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsFileSystemExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams
{
    /// <summary>
    /// Reacts to navigation and reset messages only when their ViewModelId matches its own.
    /// Messages meant for another instance subscribed to the same aggregator are ignored.
    /// </summary>
    public class FileSystemToTeamsContentViewModel : FileSystemToTeamsBase, IHandle<NavigationMessage>, IHandle<ResetTeamValuesMessage>
    {
        #region Properties
        /// <summary>
        /// Destination team explorer. It is built on the first visit to DestinationItems once the
        /// licence check passes, and cleared by a reset from SourceContent or TargetConnection.
        /// </summary>
        TeamResourceExplorerViewModel teamTargetResourceExplorerViewModel;
        public TeamResourceExplorerViewModel TeamTargetResourceExplorerViewModel
        {
            get { return teamTargetResourceExplorerViewModel; }
            set
            {
                teamTargetResourceExplorerViewModel = value;
                NotifyOfPropertyChange(() => TeamTargetResourceExplorerViewModel);
            }
        }
        /// <summary>
        /// Starts Collapsed through its backing field. CollapseAllControls hides it on each move,
        /// and the DestinationItems screen shows it again.
        /// </summary>
        public Visibility TeamTargetExplorerVisibility
        {
            get { return teamTargetExplorerVisibility; }
            set
            {
                teamTargetExplorerVisibility = value;
                NotifyOfPropertyChange(() => TeamTargetExplorerVisibility);
            }
        }
        /// <summary>
        /// Rows of the configuration step, one per picked item. It stays null until that screen is
        /// first visited. GetSelectedNodes, GetImportsAsync and the scheduling code treat null as
        /// "no configuration step" and send every pick into the chosen folder.
        /// </summary>
        FSChannelConfigurationViewModel fSChannelConfigurationViewModel;
        public FSChannelConfigurationViewModel FSChannelConfigurationViewModel
        {
            get { return fSChannelConfigurationViewModel; }
            set
            {
                fSChannelConfigurationViewModel = value;
                NotifyOfPropertyChange(() => FSChannelConfigurationViewModel);
            }
        }

        Visibility fileSystemConfigurationVisibility;
        /// <summary>
        /// Gets or sets the visibility of the file system configuration screen
        /// </summary>
        public Visibility FileSystemConfigurationVisibility
        {
            get { return fileSystemConfigurationVisibility; }
            set
            {
                fileSystemConfigurationVisibility = value;
                NotifyOfPropertyChange(() => FileSystemConfigurationVisibility);
            }
        }

        /// <summary>
        /// Set on each visit to DestinationItems from whether any picked resource has type "File
        /// Folder". It decides whether the configuration step exists, whether the package targets
        /// the team's Shared Documents library, and the step-number offsets navigation uses.
        /// </summary>
        bool _isFoldersSelectedInSource = false;
        BindableCollection<KeyValuePair<string, string>> contentTypes;
        public BindableCollection<KeyValuePair<string, string>> ContentTypes
        {
            get { return contentTypes; }
            set
            {
                contentTypes = value;
                NotifyOfPropertyChange(() => ContentTypes);
            }
        }
        KeyValuePair<string, string> selectedContentType;
        public KeyValuePair<string, string> SelectedContentType
        {
            get { return selectedContentType; }
            set
            {
                selectedContentType = value;
                NotifyOfPropertyChange(() => SelectedContentType);
            }
        }
        #endregion
        private Visibility teamTargetExplorerVisibility = Visibility.Collapsed;
        /// <summary>
        /// Built on the first visit to Mappings. Until then it is null, and readers of TargetList
        /// look the library up again.
        /// </summary>
        private ContentMigrationInputPackage _contentMigrationInputPackage;
        /// <summary>
        /// Used only to filter each import's nodes by the global settings' date range.
        /// </summary>
        private readonly IFileSystemManager _fileSystemManager;
        #region Constructor
        public FileSystemToTeamsContentViewModel(ILifetimeScope scope, IConnectionManager connectionManager, IEventAggregator eventAggregator, IMetroDialogManager metroDialogManager, IMigrationHistoryManager migrationHistoryManager, IFileSystemManager fileSystemManager) :
          base(scope, connectionManager, eventAggregator, metroDialogManager, migrationHistoryManager)
        {
            // Subscribing here is what lets the Handle methods receive published messages.
            EventAggregator.Subscribe(this);
            _fileSystemManager = fileSystemManager;
            MigrationModule = MigrationModule.FileSystemTeams;
            // The module is also set on MigrationConfig because that object is serialized whole
            // into scheduled items.
            MigrationConfig.MigrationModule = MigrationModule.FileSystemTeams;
            // The wizard starts with all seven steps. AddOrRemoveChannelSettings may later remove
            // step 4 and renumber the rest.
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule, ViewModelId, MigrationConfig, false);
            // Opens the first step, which builds the file system source explorer.
            NavigateToScreen(FileSystemContentToTeamsScreen.SourceContent);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Each StepNumber must equal the step's list position plus one, because ActivateScreen
        /// reaches the previous step as WizardSteps[StepNumber - 2]. AddOrRemoveChannelSettings
        /// keeps that true when it removes or inserts step 4.
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            return new List<WizardStep>
            {
                new WizardStep() { Title = "FileSystem Content", Description = "Select Files or Folders", StepNumber = 1, TeamScreenName = FileSystemContentToTeamsScreen.SourceContent.ToString() },
                new WizardStep() { Title = "Connect Destination", Description = "Connect to your target tenant", StepNumber = 2, TeamScreenName = FileSystemContentToTeamsScreen.TargetConnection.ToString() },
                new WizardStep() { Title = "Choose Target location", Description = "Choose team or channel/folder where we migrate the content", StepNumber = 3, TeamScreenName = FileSystemContentToTeamsScreen.DestinationItems.ToString() },
                new WizardStep() { Title = "File System Configurations", Description = "Plan how to migrate Folders and File(s)", StepNumber = 4, TeamScreenName = FileSystemContentToTeamsScreen.FileSytemConfiguration.ToString() },
                new WizardStep(){ Title = "Mappings", Description = "Plan your mappings", StepNumber = 5, TeamScreenName=FileSystemContentToTeamsScreen.Mappings.ToString() },
                new WizardStep() { Title = "Global Settings", Description = "Plan your global settings", StepNumber = 6, TeamScreenName=FileSystemContentToTeamsScreen.GlobalSettings.ToString()},
                new WizardStep() { Title = "Review", Description = "Review and start your migration", StepNumber = 7, TeamScreenName = FileSystemContentToTeamsScreen.ReviewScreen.ToString(), IsLastRecord=true}
            };
        }

        /// <summary>
        /// Every screen change goes through here. As an async void method it cannot be awaited, so
        /// callers continue at its first await, and exceptions are logged in the catch instead of
        /// surfacing. The finally records the screen's enum value as CurrentScreenNumber, which
        /// ActivateScreen and the navigation handlers read as the previous position on the next
        /// move.
        /// </summary>
        async void NavigateToScreen(FileSystemContentToTeamsScreen screenName)
        {
            try
            {
                IsBusy = true;
                // Runs before the switch so it compares the target against the previous
                // CurrentScreenNumber to tell a backward move from a forward one.
                ActivateScreen(screenName);

                switch (screenName)
                {
                    case FileSystemContentToTeamsScreen.SourceContent:

                        // The source explorer is created once and keeps its picks when the user
                        // comes back to this step.
                        if (SourceExplorer == null)
                        {
                            SourceExplorer = new TeamsFileSystemExplorerViewModel(MigrationBaseFactory, EventAggregator, ViewModelId, 2, true);
                        }
                        SourceExplorer?.ClearSearchText();
                        SourceConnectionControlVisibility = Visibility.Visible;
                        break;
                    case FileSystemContentToTeamsScreen.TargetConnection:
                        // Connections are loaded only on first creation, so returning here keeps
                        // the earlier selection.
                        if (TargetConnection == null)
                        {
                            NotifyOfPropertyChange(() => DisplayName);
                            TargetConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, MigrationConfig, ExplorerPosition.Destination, ViewModelId, 3, DialogManager);
                            TargetConnection.LoadConnections();
                        }
                        TargetConnection?.ClearSearchText();
                        DestinationConnectionVisibility = Visibility.Visible;
                        break;
                    case FileSystemContentToTeamsScreen.DestinationItems:
                        // Re-read on every visit, so changing the picks and coming forward again
                        // adds or removes the configuration step. canRemove is true when no folder
                        // is picked.
                        _isFoldersSelectedInSource = SourceExplorer.SelectedResources.Any(s=>s.Type == "File Folder");
                        AddOrRemoveChannelSettings(!_isFoldersSelectedInSource);
                        #region  Team Target Explorer
                        if (TeamTargetResourceExplorerViewModel == null)
                        {
                            // Without a licence for the selected connection, the wizard goes back
                            // to the connection screen instead of building the explorer.
                            if (await CheckTeamsHasLicense(TargetConnection.SelectedTeamConnection))
                            {
                                TeamTargetResourceExplorerViewModel = new TeamResourceExplorerViewModel(EventAggregator, MigrationBaseFactory, ExplorerPosition.Destination, ViewModelId, TargetConnection.SelectedTeamConnection, 4, true)
                                {
                                    AllowMultiResourceSelection = false,
                                    Title = "Choose Content",
                                    ScreenDescription = "Choose the team where we migrate the selected channels.",
                                    IsChannelSelectedInSource = _isFoldersSelectedInSource
                                };
                                // Awaited so the teams are loaded before the explorer is made
                                // visible below.
                                await TeamTargetResourceExplorerViewModel.FetchTeamsAsync();
                            }
                            else
                            {
                                // Setting CurrentScreenNumber first makes
                                // NavigateToNextScreen(true) step back one from this screen.
                                // Reassigning screenName makes the finally block record the
                                // connection screen rather than this one.
                                CurrentScreenNumber = (int)screenName;
                                screenName = FileSystemContentToTeamsScreen.TargetConnection;
                                NavigateToNextScreen(true);
                                return;
                            }
                        }
                        TeamTargetExplorerVisibility = Visibility.Visible;
                        #endregion
                        break;
                    case FileSystemContentToTeamsScreen.FileSytemConfiguration:
                        #region  Team Target Explorer
                        // Built once. The destination connection is switched to the chosen team's
                        // site before the rows and the channel list are loaded.
                        if (FSChannelConfigurationViewModel == null)
                        {
                            NotifyOfPropertyChange(() => DisplayName);
                            // Must finish before anything reads
                            // MigrationConfig.DestinationConnection, since it replaces that
                            // connection with one for the selected team's site.
                            await FillDestinationConnection();
                            // The explorer's flag was set only when the explorer was created, so
                            // the current pick state is copied onto it again here.
                            TeamTargetResourceExplorerViewModel.IsChannelSelectedInSource = _isFoldersSelectedInSource;
                            // Each picked item becomes a row keyed by its path, and the rows are
                            // shown under the selected team's name.
                            FSChannelConfigurationViewModel = new FSChannelConfigurationViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, SourceExplorer.SelectedResources.Select(s=> ConvertToChannelResouce(s)).ToList(), true, 5) { TeamName = TeamTargetResourceExplorerViewModel.SelectedTeam.DisplayName};
                            // Loads the team's existing channels by the selected team's Id.
                            await FSChannelConfigurationViewModel.FetchTeamChannelsAsync(TeamTargetResourceExplorerViewModel.SelectedTeam.Id);
                        }
                       
                        FileSystemConfigurationVisibility = Visibility.Visible;
                        #endregion
                        break;
                    case FileSystemContentToTeamsScreen.Mappings:
                        if (MappingsViewModel == null)
                        {
                            // Built once. The source side uses the config's source connection with
                            // no site URL. The destination side uses the connection and site URL
                            // that FillDestinationConnection set.
                            MappingsViewModel = new MappingsViewModel(ViewModelId
                                                                     , EventAggregator
                                                                     , SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory)
                                                                     , SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl, MigrationBaseFactory)
                                                                     , MigrationBaseFactory, 0, 6, false, null, true)
                            {
                                HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any."
                            };
                            // The package must exist before CreateFileSystemMappings, which takes
                            // it. The calls run in this order: saved mappings, content, file
                            // system mappings, and only then dialog initialisation.
                            await PrepareContentMigrationInputPackage();
                            await MappingsViewModel.FillSavedMappings();
                            await MappingsViewModel.LoadContent();
                            await MappingsViewModel.CreateFileSystemMappings(_contentMigrationInputPackage);
                            await MappingsViewModel.FileSystemMappingDialog.Initialize(ViewModelId);

                        }
                        // Clearing both searches and the empty selection runs on every visit, not
                        // just the first, so the mapping dialog opens unfiltered.
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;
                    case FileSystemContentToTeamsScreen.GlobalSettings:
                        if (GlobalSettingsViewModel == null)
                        {
                            // Built once, so settings made earlier survive moving back and forth
                            // until a reset clears them.
                            GlobalSettingsViewModel = new FileSystemGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 7, HasAzureConection);
                        }

                        GlobalSettingsViewModelVisibility = Visibility.Visible;
                        break;

                    case FileSystemContentToTeamsScreen.ReviewScreen:
                        // Unlike the other steps, the review is rebuilt on every visit so it
                        // reflects the current global settings.
                        FileSystemToTeamsReviewViewModel = new FileSystemToTeamsReviewViewModel(EventAggregator, MigrationBaseFactory,
                                                                                                ViewModelId, 8, GlobalSettingsViewModel, false);
                        ReviewViewModelVisibility = Visibility.Visible;
                        break;
                    case FileSystemContentToTeamsScreen.StartMigration:
                        // StartMigration has no wizard step of its own. GetScreenNameByStepNumber
                        // returns it for the number one past the review step.
                        await StartFileSystemToTeamsMigration();
                        break;
                }
            }
            catch (Exception e)
            {
                // Logged and swallowed. The null-conditional skips logging entirely when
                // MigrationConfig is null.
                MigrationConfig?.Logger.LogException(e, "");
            }
            finally
            {
                // Runs on every path, including the early return after a failed licence check.
                CurrentScreenNumber = (int)screenName;
                IsBusy = false;
            }
        }
        /// <summary>
        /// Builds a configuration row from a picked item. Its name serves as both the channel
        /// display name and the default destination name, and the row starts as migrate-as-folder.
        /// </summary>
        private ChannelResource ConvertToChannelResouce(FileInformation fileInformation)
        {
            return new ChannelResource
            {
                // The row's Id is the picked file or folder, which the run reads.
                Id = fileInformation.Path,
                Resource = new SKChannel { DisplayName = fileInformation.Name },
                DestName = fileInformation.Name,
                FSObjectMigrateAs = SPObjectMigrateAs.Folder
            };
        }
        /// <summary>
        /// canRemove true drops the configuration step; false restores it. Removal runs only while
        /// seven steps exist, so repeated calls do nothing. ToList copies the steps first because
        /// the list changes inside the loop. Example: with step 4 removed, Mappings 5, Global
        /// Settings 6 and Review 7 become 4, 5 and 6.
        /// </summary>
        private void AddOrRemoveChannelSettings(bool canRemove = false)
        {
            if(canRemove)
            {
                if(WizardInfoViewModel.WizardSteps.Count == 7)
                {
                    foreach (var item in WizardInfoViewModel.WizardSteps.Skip(3).ToList())
                    {
                        if (item.TeamScreenName == FileSystemContentToTeamsScreen.FileSytemConfiguration.ToString())
                            WizardInfoViewModel.WizardSteps.Remove(item);
                        else
                            item.StepNumber -= 1;
                    }
                }
                // AlternateIndexCount follows the step count after a removal, just as it does
                // after an insertion.
                WizardInfoViewModel.AlternateIndexCount = WizardInfoViewModel.WizardSteps.Count;
            }
            else
            {
                // Inserting only when the step is absent keeps a second call from adding a
                // duplicate. The step goes back at index 3 and every later step moves up one, so
                // Mappings returns from 4 to 5.
                if (!WizardInfoViewModel.WizardSteps.Any(s=>s.TeamScreenName == FileSystemContentToTeamsScreen.FileSytemConfiguration.ToString()))
                {
                    var FSConfigWizard = new WizardStep() { Title = "File System Configurations", Description = "Plan how to migrate Folders and File(s)", StepNumber = 4, TeamScreenName = FileSystemContentToTeamsScreen.FileSytemConfiguration.ToString() };
                    WizardInfoViewModel.WizardSteps.Insert(3, FSConfigWizard );
                    foreach (var item in WizardInfoViewModel.WizardSteps.Skip(4))
                        item.StepNumber += 1;
                    WizardInfoViewModel.AlternateIndexCount = WizardInfoViewModel.WizardSteps.Count;
                }
            }
        }
        /// <summary>
        /// With folders picked, the target is the team's Shared Documents library; otherwise it is
        /// the list open in the team explorer. A failure is logged and leaves the previous package
        /// (null on first use) in place.
        /// </summary>
        private async Task PrepareContentMigrationInputPackage()
        {
            try
            {
                var destinationList = _isFoldersSelectedInSource ? await GetSharedDocumentLibraryAsync(MigrationConfig.DestinationConnection) : TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentList;
                _contentMigrationInputPackage = new ContentMigrationInputPackage()
                {
                    TargetConnection = MigrationConfig.DestinationConnection,
                    TargetList = destinationList.ToResource()
                };

            }
            catch (Exception e)
            {
                MigrationConfig.Logger.LogException(e, "");

            }
        }
        /// <summary>
        /// Asks the Teams data provider for the selected team's site URL. It then replaces
        /// MigrationConfig.DestinationConnection with the connection FillAndGetConnection builds
        /// for that site.
        /// </summary>
        private async Task FillDestinationConnection()
        {
            var siteUrl = string.Empty;
            using (var dataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
            {
                siteUrl = await dataProvider.GetSiteUrl(TargetConnection.SelectedTeamConnection, TeamTargetResourceExplorerViewModel.SelectedTeam.Id);
            }
            MigrationConfig.DestinationConnection = await FillAndGetConnection(siteUrl);
        }
        /// <summary>
        /// Builds a connection to the team's site from the selected team connection and the current
        /// MigrationConfig.DestinationConnection. It reads that connection's Credentials and
        /// MicrosoftConnections, so one must already be set; the List copy constructor throws on a
        /// null MicrosoftConnections.
        /// </summary>
        public async Task<Connection> FillAndGetConnection(string siteUrl)
        {
            List<Cookie> newCookieColl = new List<Cookie>();
            // For cloud service authentication, the team connection's cookies are re-created with
            // path "/" and a domain derived from the site URL. The original cookies are left
            // unchanged.
            if(TargetConnection.SelectedTeamConnection.AuthenticationType == AuthenticationType.CloudServiceAuthentication)
            {
                foreach (Cookie c in TargetConnection.SelectedTeamConnection.Cookies.ToList())
                {
                    newCookieColl.Add(new Cookie(c.Name, c.Value, "/", SKHelper.GetCookieDomainForOnline(siteUrl)));
                }
            }
            // The authentication type follows the old destination connection: no Credentials gives
            // CloudServiceAuthentication, otherwise WindowsAuthentication. Basic credentials are
            // set only when the team connection carries a password. Cookies are the re-created
            // list when it has any, otherwise the team connection's own, which may be null.
            Connection connection = new Connection
            {
                AuthenticationType = MigrationConfig.DestinationConnection.Credentials == null ? AuthenticationType.CloudServiceAuthentication : AuthenticationType.WindowsAuthentication,
                Credentials = !string.IsNullOrEmpty(TargetConnection.SelectedTeamConnection.Password) ? new Basic() { UserName = TargetConnection.SelectedTeamConnection.DisplayableId, DecryptedPassword = TargetConnection.SelectedTeamConnection.Password } : null,
                Domain = SKHelper.GetDomianUrl(siteUrl),
                Environment = SharePointEnvironment.OnPremises,
                Id = new Guid().ToString(),
                IsAccessTokenAuth = true,
                IsCentralAdmin = false,
                IsFormsAuthentication = false,
                IsNetworkCredentials = false,
                IsNew = false,
                SiteUrl = siteUrl,
                RootSiteUrl = siteUrl,
                SharePointVersion = SharePointVersion.Teams.ToString(),
                SPVersion = SharePointVersion.Teams,
                SiteName = siteUrl,
                ServerExtentionVersion = "16.0.19520.12039",
                MicrosoftConnections = new List<MicrosoftConnection>(MigrationConfig.DestinationConnection.MicrosoftConnections),
                Cookies = newCookieColl.Count() > 0 ? newCookieColl : TargetConnection.SelectedTeamConnection.Cookies
            };
            // Reads the site and web on a worker thread. When the web comes back, its Name
            // replaces SiteName; otherwise SiteName stays the site URL.
            using (var client = new SKClient(connection, siteUrl, MigrationConfig))
            {
                var result = await Task.Run(() => client.GetSiteAndWeb());
                if (result != null && result.Item2 != null)
                    connection.SiteName = result.Item2.Name;
            }
            // With no cookies at all, the site's authentication page is probed. If it answers,
            // cookies are fetched with the connection's credentials and all given one domain: the
            // page's value, or the domain derived from the site URL when that value is null. If no
            // cookies come back, Cookies stays null.
            if (connection.Cookies is null)
            {
                using (var rpc = new SKRemoteCall(connection, MigrationConfig))
                {
                    SKKeyValuePair<Uri, string> getAuthenticationPage = await Task.Run(() => rpc.GetAuthenticationPage(siteUrl));
                    if (getAuthenticationPage != null)
                    {
                        using (ISKMigrationHelper skMigrationHelper = MigrationBaseFactory.GetInstance<ISKMigrationHelper>())
                        {
                            List<Cookie> cookies = await Task.Run(() => skMigrationHelper.GetCookiesForOnline(siteUrl, connection.Credentials));
                            if (cookies != null && cookies.Count > 0)
                            {
                                string domain = getAuthenticationPage.Value ?? SKHelper.GetCookieDomainForOnline(siteUrl);
                                foreach (Cookie c in cookies)
                                    c.Domain = domain;
                                connection.Cookies = cookies;
                            }
                        }
                    }
                }
            }
            return connection;
        }
    
        /// <summary>
        /// When the team explorer has exactly one selected SharePoint-kind channel, the library is
        /// "/Shared Documents" on the site that owns the selected channel's URL. Otherwise it is
        /// "/Shared Documents" under the connection's own site. Any exception is logged and an
        /// empty SKListOrLibrary is returned instead.
        /// </summary>
        private async Task<SKListOrLibrary> GetSharedDocumentLibraryAsync(Connection connection)
        {
            try
            {
                if (TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel != null && TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannels.Count(s => s.KindOfTeam == KindOfTeam.SharePoint) == 1)
                {
                    var channelUrl = TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel.Url;
                    var siteUrl = string.Empty;
                    using (SKWebService skWebService = new SKWebService(connection, channelUrl, MigrationConfig))
                    {
                        siteUrl = skWebService.GetSiteUrl(channelUrl);
                    }
                    using (SPDataProvider spDataProvider = new SPDataProvider(connection, siteUrl, MigrationBaseFactory))
                    {
                        return await Task.Run(() => spDataProvider.GetListByUrl(SKHelper.UrlCombine(siteUrl, "/Shared Documents")));
                    }
                }
                else
                {
                    using (SPDataProvider spDataProvider = new SPDataProvider(connection, connection.SiteUrl, MigrationBaseFactory))
                    {
                        return await Task.Run(() => spDataProvider.GetListByUrl(SKHelper.UrlCombine(connection.SiteUrl, "/Shared Documents")));
                    }

                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
                return new SKListOrLibrary();
            }
        }
        /// <summary>
        /// A scheduled run only saves a job; otherwise the import runs here. The config is prepared
        /// before the listener starts. In every outcome, FinishAddItems is called before the
        /// listener task is awaited, and the finally always saves the full report, notifies and
        /// shows the completion dialog.
        /// </summary>
        private async Task StartFileSystemToTeamsMigration()
        {
            if (GlobalSettingsViewModel.IsScheduledMigration)
            {
                await StartContentScheduleMigration();
            }
            else
            {
                var listOfDestinationIds = new List<string>();
                try
                {

                    MigrationConfig.Logger.LogInfoMessage("Started: StartTeamsContentMigration");
                    PrepareForMigration();
                    var targetItemsExplorer = TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel;
                    // Column and content type mappings are copied into the template before the
                    // config is prepared; this screen makes neither tab, so both stay null.
                    GlobalSettingsViewModel.ContentMigrationTemplateMessage.ColumnMappings = MappingsViewModel.FieldMappingsViewModel?.ColumnMappings;
                    GlobalSettingsViewModel.ContentMigrationTemplateMessage.ContentTypeMapping = MappingsViewModel.TeamsContentTypeMappingsViewModel?.ContentTypeMappings;
                    // PrepareConfigForMigration sets the people mappings from the dialog, which
                    // may be null. The next line replaces a null with an empty list.
                    await PrepareConfigForMigration(ActionType.Content);
                    MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
                    // The listener starts before any import so it runs alongside them. Its task is
                    // awaited only after FinishAddItems.
                    BlockingCollectionHandle = Task.Run(StartListening);
                    // The picked files and folders (walked, then filtered by the settings' date range)
                    // go, as the configuration step's rows say, into the channel folder, a new
                    // channel or the library, through the file system import.
                    foreach (var (destination, nodes) in await GetImportsAsync())
                    {
                        // Each destination's nodes are filtered separately by the template's date
                        // range before import.
                        var tree = _fileSystemManager.FilterFileSystemByDate(nodes, GlobalSettingsViewModel.ContentMigrationTemplateMessage);
                        // A new importer is taken for each destination and disposed once its
                        // import finishes. Because each import is awaited inside the loop,
                        // destinations are imported one after another.
                        using (var importer = MigrationBaseFactory.GetInstance<ISKFileSystemToSPImporter>())
                            await importer.StartImportFromFsToSP(tree, destination, destination.SiteUrl, GlobalSettingsViewModel.ImportCopyOptionsMessage, GlobalSettingsViewModel.ContentMigrationTemplateMessage);
                    }
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    // The status is read from the config only after the listener task has
                    // completed.
                    SetMigrationStatusFromConfig();
                    MigrationConfig.Logger.LogInfoMessage("Completed: StartTeamsContentMigration");
                }
                catch (OperationCanceledException)
                {
                    // Cancellation marks the report Cancelled and the status Cancelling.
                    // CnvrtStartedToCancel runs only when IsCancelledByBehaviour is set.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogError("StartItemMigration: Migration Operation was Cancelled by User");
                    MigrationConfig.Report.Status = MigrationConclusion.Cancelled;
                    MigrationStatus = MigrationStatus.Cancelling;
                    if (IsCancelledByBehaviour)
                        await CnvrtStartedToCancel();

                }
                catch (Exception se)
                {
                    // Any other failure is logged and sets the status to Failed, after the
                    // listener task has been awaited.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(se, "");
                    MigrationStatus = MigrationStatus.Failed;
                }
                finally
                {
                    // The report is saved here with SaveMode.All, after PrepareConfigForMigration
                    // saved it with SaveMode.Add at the start.
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.All,
                        ControlType = SharePointSiteObject.Folder
                    });
                    NotifyMigrationCompleted();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                    ShowMigrationCompletionDialog(ActionType);
                    // CancelSource is disposed after every immediate run, whatever its outcome.
                    CancelSource.Dispose();
                }
            }
        }

        /// <summary>
        /// Saves a pending scheduled item holding the serialized config and choices, then a master
        /// item that points to it. isScheduled turns false on any exception, which decides the
        /// dialog text and whether the tab closes.
        /// </summary>
        private async Task StartContentScheduleMigration()
        {

            var isScheduled = true;
            ScheduleMasterItem masterJob = null;
            try
            {
                IsBusy = true;
                MigrationConfig.Logger.LogInfoMessage("Started: StartContentScheduleMigration");
                var listOfDestinationIds = new List<string>();

                // Mappings are copied into the config and template here, before both are
                // serialized below, so the job carries them.
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();

                GlobalSettingsViewModel.ContentMigrationTemplateMessage.ColumnMappings = MappingsViewModel.FieldMappingsViewModel?.ColumnMappings;
                GlobalSettingsViewModel.ContentMigrationTemplateMessage.ContentTypeMapping = MappingsViewModel.TeamsContentTypeMappingsViewModel?.ContentTypeMappings;
                // Moves a past schedule date, and the interval's time, up to now before the item
                // takes its date.
                SetScheduleTimeForMiration();
                MigrationConfig.ActionType = ActionType.Content;
                // The job holds the picked files and folders (walked when it runs), the template, the
                // channel folder with the copy options, and for the configuration step's rows the
                // library, the team and each row's choice (migrate as, flatten), which the run follows.
                var rows = FSChannelConfigurationViewModel?.RawSlackChannelResources;
                var schedule = GlobalSettingsViewModel.ScheduleJobConfiguration;
                var scheduledItem = new ScheduledItem
                {
                    Name = schedule.ScheduleName,
                    ScheduledDate = schedule.ScheduledDate.CompareTo(DateTime.Now) > 0 ? schedule.ScheduledDate : DateTime.Now.AddMinutes(1),
                    CreatedOn = DateTime.Now,
                    MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                    SharePointObect = SharePointSiteObject.MigrationScheduler,
                    MigrationModule = MigrationModule,
                    MigrationStatus = ScheduledMigrationStatus.Pending,
                    SelectedSourceItems = JsonConvert.SerializeObject(GetSelectedNodes()),
                    CopyOptions = SerializationHelper.Serialize(GlobalSettingsViewModel.ContentMigrationTemplateMessage),
                    AditionalInfo = JsonConvert.SerializeObject(Tuple.Create(await GetDestinationFolderAsync(), GlobalSettingsViewModel.ImportCopyOptionsMessage,
                        rows == null ? null : _contentMigrationInputPackage?.TargetList ?? (await GetSharedDocumentLibraryAsync(MigrationConfig.DestinationConnection)).ToResource(),
                        TeamTargetResourceExplorerViewModel.SelectedTeam?.Id,
                        rows?.Where(r => r.CanMigrate).Select(r => Tuple.Create(r.Id, r.FSObjectMigrateAs, r.CanMergeNestedFolder)).ToList())),
                    ParentId = schedule.ScheduleParent?.Id ?? 0,
                    ParentName = schedule.ScheduleParent?.Title ?? string.Empty,
                    ScheduleInterval = schedule.SelectedInterval,
                    ScheduleConfig = schedule.ScheduleConfig,
                    StartsFrom = schedule.StartFrom,
                    EndsOn = schedule.EndsOn
                };
                // Saved before the master item is built, because the master lists
                // scheduledItem.Id.
                await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                // One master per scheduling, holding exactly one scheduled item, as
                // ScheduledJobsCount records.
                masterJob = new ScheduleMasterItem
                {
                    Name = Constant.MyComputer + " :: " + TargetConnection.SelectedTeamConnection.TenantName,
                    CreatedOn = DateTime.Now,
                    MigrationModule = MigrationModule,
                    SourceConnectionUrl = Constant.MyComputer,
                    DestConnectionUrl = TargetConnection.SelectedTeamConnection.TenantName,
                    PeopleInfo = MigrationConfig.PeopleOrGroupInfo,
                    ScheduledItemsIds = new List<int> { scheduledItem.Id },
                    ScheduledJobsCount = 1
                };
                await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);

                MigrationConfig.Logger.LogInfoMessage("Completed: StartContentScheduleMigration");
            }
            catch (Exception e)
            {
                isScheduled = false;
                MigrationConfig.Logger.LogException(e, "");
            }
            finally
            {
                // Runs on both outcomes. Only a successful save refreshes the scheduled list and
                // closes the tab, passing the master item along.
                IsBusy = false;
                if (isScheduled)
                    EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage { CanUpdateTeams = true });
                ScheduleInfoDialogViewModel messageDialog = new ScheduleInfoDialogViewModel(isScheduled ? Constant.Info : Constant.Error, isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage);
                await DialogManager.ShowModalPopup(messageDialog, this);
                if (isScheduled)
                    EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage
                    {
                        MigrationModule = MigrationModule,
                        ViewModelId = ViewModelId,
                        ScheduleMasterItem = masterJob
                    });
            }
        }

        /// <summary>
        /// The channel folder the content goes into: the folder open in the team explorer, else the
        /// selected channel's folder, else the root of the library PrepareContentMigrationInputPackage chose.
        /// </summary>
        private async Task<Resource> GetDestinationFolderAsync()
        {
            // Starts from the package's library, or looks the library up again when no package was
            // built.
            var destination = _contentMigrationInputPackage?.TargetList ?? (await GetSharedDocumentLibraryAsync(MigrationConfig.DestinationConnection)).ToResource();
            var explorer = TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel;
            // An open folder's URL wins over the selected channel's. With neither, the library
            // root is returned as it is. Example: an empty CurrentUrl and a set channel URL make
            // the destination a Folder with the channel URL.
            var folder = !string.IsNullOrEmpty(explorer?.CurrentUrl) ? explorer.CurrentUrl : explorer?.SelectedChannel?.Url;
            if (!string.IsNullOrEmpty(folder))
            {
                destination.NodeType = SharePointSiteObject.Folder;
                destination.Url = folder;
            }
            return destination;
        }

        /// <summary>
        /// The explorer's picked files and folders as the import's top-level nodes: with the
        /// configuration step (folders picked), only its rows to migrate, under their destination
        /// names (where each goes is the row's choice, followed by GetImportsAsync or the scheduled run).
        /// </summary>
        private List<SKFileSystemTree> GetSelectedNodes()
        {
            var rows = FSChannelConfigurationViewModel?.RawSlackChannelResources;
            // Pairs each picked item with the row whose Id equals its path.
            return SourceExplorer.SelectedResources
                .Select(s => (Item: s, Row: rows?.FirstOrDefault(r => r.Id == s.Path)))
                .Where(p => rows == null || p.Row != null && p.Row.CanMigrate)
                .Select(p =>
                {
                    // Folder or file is chosen from the explorer's type. Top nodes get an empty
                    // parent URL and no parent Id, so their Url is "/" plus the name.
                    var node = ToNode(p.Item.Type == Constant.FileFolder ? (FileSystemInfo)new DirectoryInfo(p.Item.Path) : new FileInfo(p.Item.Path), string.Empty, null);
                    if (p.Row != null)
                        Rename(node, p.Row.DestName);
                    return node;
                }).ToList();
        }

        /// <summary>
        /// Used only on top-level nodes, since it resets Url to "/" plus the name, and blank names
        /// are ignored. Example: "  Reports " gives Name "Reports" and Url "/Reports". FullUrl is
        /// untouched, so content is still read from the original disk path.
        /// </summary>
        private static void Rename(SKFileSystemTree node, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return;
            node.Name = node.SourceItemTitle = name.Trim();
            node.Url = "/" + node.Name;
        }

        /// <summary>
        /// What the run imports, where: without the configuration step every picked item goes into
        /// the chosen folder. With it, each row to migrate goes as its FSObjectMigrateAs says: as a
        /// folder named DestName into the chosen folder; as a new channel DestName of the team (its
        /// content into the channel's folder); or its content into the library's root. With
        /// CanMergeNestedFolder the row's files lose their sub-folders.
        /// </summary>
        private async Task<List<(Resource Destination, List<SKFileSystemTree> Nodes)>> GetImportsAsync()
        {
            // The chosen folder is the destination for every row that is neither a new channel nor
            // merged into the library.
            var folder = await GetDestinationFolderAsync();
            var rows = FSChannelConfigurationViewModel?.RawSlackChannelResources;
            // Without the configuration step, a single import takes every pick and everything
            // below it, walked on a worker thread.
            if (rows == null)
                return new List<(Resource, List<SKFileSystemTree>)> { (folder, await Task.Run(() => GetSelectedNodes().SelectMany(n => AddFolderContent(n)).ToList())) };
            // Target for new channels and merged rows: the package's library, or a fresh lookup
            // when there is no package.
            var library = _contentMigrationInputPackage?.TargetList ?? (await GetSharedDocumentLibraryAsync(MigrationConfig.DestinationConnection)).ToResource();
            var imports = new List<(Resource, List<SKFileSystemTree>)>();
            // Rows not marked CanMigrate, or with an empty Id, produce no import.
            foreach (var row in rows.Where(r => r.CanMigrate && !string.IsNullOrEmpty(r.Id)))
            {
                // Here the disk decides folder or file: an Id that is not an existing directory is
                // treated as a file.
                var top = ToNode(Directory.Exists(row.Id) ? (FileSystemInfo)new DirectoryInfo(row.Id) : new FileInfo(row.Id), string.Empty, null);
                var destination = folder;
                bool keepTop = true;
                // CreateNewChannel and MergeToLibrary apply only to folders. A file row with
                // either choice falls to the last branch and goes into the chosen folder under its
                // DestName.
                if (row.FSObjectMigrateAs == SPObjectMigrateAs.CreateNewChannel && Equals(top.Type, SharePointSiteObject.FileSystemFolder))
                {
                    // The channel's folder is the folder of its name at the library's root.
                    SKChannel channel;
                    using (var teamsImporter = MigrationBaseFactory.GetInstance<ISKSharepointToTeamsImporter>())
                        channel = await teamsImporter.CreateChannel(TargetConnection.SelectedTeamConnection, row.DestName.Trim(), row.DestName.Trim(), TeamTargetResourceExplorerViewModel.SelectedTeam.Id);
                    destination = library;
                    Rename(top, channel.DisplayName);
                }
                else if (row.FSObjectMigrateAs == SPObjectMigrateAs.MergeToLibrary && Equals(top.Type, SharePointSiteObject.FileSystemFolder))
                {
                    destination = library;
                    keepTop = false;
                    top.Url = string.Empty;
                }
                else
                    Rename(top, row.DestName);
                // ToList makes the lazy walk run on the worker thread. Children take their Url
                // from the top's Url as set above.
                var nodes = await Task.Run(() => AddFolderContent(top).ToList());
                // Flattening keeps only the top and the files, re-addressing each file directly
                // under the top. Example: "/Docs/2020/x.pdf" becomes "/Docs/x.pdf". Two files with
                // the same name in different sub-folders end up with the same Url.
                if (row.CanMergeNestedFolder)
                    nodes = nodes.Where(n => n == top || Equals(n.Type, SharePointSiteObject.FileSystemFile)).Select(n =>
                    {
                        if (n != top) n.Url = top.Url + "/" + n.Name;
                        return n;
                    }).ToList();
                // Removing the top leaves only its content, which then lands directly in the
                // library.
                if (!keepTop)
                    nodes.Remove(top);
                // Each row is its own import with its own destination, imported in row order.
                imports.Add((destination, nodes));
            }
            return imports;
        }

        /// <summary>The node followed by, for a folder, everything below it (hidden and system items left out).</summary>
        private IEnumerable<SKFileSystemTree> AddFolderContent(SKFileSystemTree node)
        {
            // Yields the node before its children, so every folder comes ahead of its content.
            yield return node;
            // FullUrl is the disk path. A file, or a folder no longer on disk, yields only itself.
            if (!Directory.Exists(node.FullUrl))
                yield break;
            // Hidden and system items are skipped, and with a skipped folder everything under it.
            // Children take this node's Url as their parent URL and its ID as ParentId. As an
            // iterator, it raises disk errors only while the caller enumerates.
            foreach (var info in new DirectoryInfo(node.FullUrl).EnumerateFileSystemInfos().Where(i => (i.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0))
                foreach (var child in AddFolderContent(ToNode(info, node.Url, node.ID)))
                    yield return child;
        }

        /// <summary>
        /// Each call makes a new GUID, so nodes built twice for the same path get different IDs.
        /// Folders get size 0 and no extension. Convert.ToString formats the dates with the current
        /// culture.
        /// </summary>
        private static SKFileSystemTree ToNode(FileSystemInfo info, string parentUrl, string parentId)
        {
            bool isFolder = info is DirectoryInfo;
            return new SKFileSystemTree
            {
                ID = Guid.NewGuid().ToString(),
                ParentId = parentId,
                Name = info.Name,
                SourceItemTitle = info.Name,
                NameWithOutExtension = System.IO.Path.GetFileNameWithoutExtension(info.Name),
                Extension = isFolder ? null : info.Extension,
                Url = parentUrl + "/" + info.Name,
                FullUrl = info.FullName,
                Type = isFolder ? SharePointSiteObject.FileSystemFolder : SharePointSiteObject.FileSystemFile,
                Size = isFolder ? 0 : ((FileInfo)info).Length,
                Created = Convert.ToString(info.CreationTime),
                Modified = Convert.ToString(info.LastWriteTime)
            };
        }

        /// <summary>
        /// Acts only for scheduled runs whose date is already past. The date becomes now, and for
        /// the chosen interval the time of day moves up to now if it is earlier. Example: Daily at
        /// 09:00, saved at 14:30, now runs at 14:30. OnlyOnce has no separate time to move.
        /// </summary>
        private void SetScheduleTimeForMiration()
        {
            if (GlobalSettingsViewModel.IsScheduledMigration)
            {
                if (GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now) < 0)
                {
                    //If the scheduled time is past, we will reschedule to new time
                    GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate = DateTime.Now;
                    switch (GlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval)
                    {
                        case ScheduleInterval.OnlyOnce:
                            break;
                        case ScheduleInterval.Hourly:
                            if (GlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Daily:
                            if (GlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Weekly:
                            if (GlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Monthly:
                            if (GlobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GlobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears any template and site template mappings, wires the cancellation token and source
        /// into the config, and starts a new Content report saved with SaveMode.Add. Exceptions are
        /// logged and swallowed, so the migration goes on even if this setup stopped part-way.
        /// </summary>
        private async Task PrepareConfigForMigration(ActionType actionType)
        {
            try
            {
                MigrationConfig.ActionType = actionType;
                MigrationConfig.Template = null;
                MigrationConfig.SiteTemplateMappings = null;
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;
                MigrationConfig.InitializeReport(MigrationSessionType.Content);
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.Add,
                    ControlType = SharePointSiteObject.Web
                });
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                await SetRootSiteUrl();
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// A backward move only changes which step is active and whitens the line of the step
        /// before it. A forward move also enables the target step the first time and marks the step
        /// before it completed. Example: moving forward to step 3 marks WizardSteps[1], which is
        /// step 2, completed.
        /// </summary>
        private void ActivateScreen(FileSystemContentToTeamsScreen screenName)
        {
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (var item in WizardInfoViewModel.WizardSteps)
                {
                    item.IsActive = GetScreenNameByStepNumber(item.StepNumber) == screenName;
                    if (item.IsActive && item.StepNumber > 1)
                    {
                        WizardInfoViewModel.WizardSteps[item.StepNumber - 2].LineBrush = new SolidColorBrush(Colors.White);
                    }
                }
            }
            else
            {
                foreach (var item in WizardInfoViewModel.WizardSteps)
                {
                    if (!item.IsEnabled)
                    {
                        item.IsEnabled = GetScreenNameByStepNumber(item.StepNumber) == screenName;
                    }
                    item.IsActive = GetScreenNameByStepNumber(item.StepNumber) == screenName;
                    if (item.IsActive && item.StepNumber > 1)
                    {
                        var previousStep = WizardInfoViewModel.WizardSteps[item.StepNumber - 2];
                        previousStep.LineBrush = new SolidColorBrush(Colors.White);
                        previousStep.IsCompleted = true;
                    }
                }
            }
        }
        /// <summary>
        /// 8, or 7 when only six steps exist, is one past Review and maps to StartMigration.
        /// Otherwise the step with that number is looked up and its TeamScreenName parsed, so the
        /// number must match a step.
        /// </summary>
        private FileSystemContentToTeamsScreen GetScreenNameByStepNumber(int number)
        {
            if (number == 8 || (WizardInfoViewModel.WizardSteps.Count == 6 && number == 7))
                return FileSystemContentToTeamsScreen.StartMigration;
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number).TeamScreenName, out FileSystemContentToTeamsScreen fromTeamsContentScreen);
            return fromTeamsContentScreen;
        }
        /// <summary>
        /// Resets the wizard's look from the current step onward, treating CurrentScreenNumber as a
        /// step number. The current step only gets a grey line; later steps also lose their active
        /// and completed marks.
        /// </summary>
        public void  ClearWizardSteps(FileSystemContentToTeamsScreen currentScreenName)
        {
            foreach (var item in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                if (CurrentScreenNumber == item.StepNumber)
                {
                    item.LineBrush = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    item.IsCompleted = false;
                    item.IsActive = false;
                    item.LineBrush = new SolidColorBrush(Colors.Gray);
                }
            }
        }
        /// <summary>
        /// Each screen clears the view models of every step after it, so they are rebuilt from the
        /// changed input on the next visit; an earlier screen clears more. From GlobalSettings on,
        /// nothing is cleared, but the wizard steps are still reset.
        /// </summary>
        public void Handle(ResetTeamValuesMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                switch (message.CurrentScreenNumber)
                {
                    case (int)FileSystemContentToTeamsScreen.SourceContent:
                        TargetConnection = null;
                        TeamTargetResourceExplorerViewModel = null;
                        FSChannelConfigurationViewModel = null;
                        MappingsViewModel = null;
                        PermisssionLevelMappings = null;
                        PeopleOrGroupMappings = null;
                        GlobalSettingsViewModel = null;
                        FileSystemToTeamsReviewViewModel = null;
                        break;
                    case (int)FileSystemContentToTeamsScreen.TargetConnection:
                        TeamTargetResourceExplorerViewModel = null;
                        FSChannelConfigurationViewModel = null;
                        MappingsViewModel = null;
                        PermisssionLevelMappings = null;
                        PeopleOrGroupMappings = null;
                        GlobalSettingsViewModel = null;
                        FileSystemToTeamsReviewViewModel = null;
                        break;
                    case (int)FileSystemContentToTeamsScreen.DestinationItems:
                        FSChannelConfigurationViewModel = null;
                        MappingsViewModel = null;
                        PermisssionLevelMappings = null;
                        PeopleOrGroupMappings = null;
                        GlobalSettingsViewModel = null;
                        FileSystemToTeamsReviewViewModel = null;
                        break;
                    case (int)FileSystemContentToTeamsScreen.FileSytemConfiguration:
                        MappingsViewModel = null;
                        PermisssionLevelMappings = null;
                        PeopleOrGroupMappings = null;
                        GlobalSettingsViewModel = null;
                        FileSystemToTeamsReviewViewModel = null;
                        break;
                    case (int)FileSystemContentToTeamsScreen.Mappings:
                        GlobalSettingsViewModel = null;
                        FileSystemToTeamsReviewViewModel = null;
                        break;
                    case (int)FileSystemContentToTeamsScreen.GlobalSettings:
                        break;
                    case (int)FileSystemContentToTeamsScreen.ReviewScreen:
                        break;
                    case (int)FileSystemContentToTeamsScreen.StartMigration:
                        break;
                }
                ClearWizardSteps((FileSystemContentToTeamsScreen)message.CurrentScreenNumber);
            }
        }
        private void CollapseAllControls()
        {
            // Every step's panel is hidden before a move. NavigateToScreen then shows only the
            // target's panel.
            ReviewViewModelVisibility =
            GlobalSettingsViewModelVisibility =
            MappingsViewModelVisibility =
            FileSystemConfigurationVisibility =
            TeamTargetExplorerVisibility =
            DestinationConnectionVisibility =
            SourceConnectionControlVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Forward asks for the next number. Backward goes one back, or two back when no folder is
        /// picked and the current number is above 4. Example: with no folders and
        /// CurrentScreenNumber 6, going back asks for step 4. Going forward asks for step 7, which
        /// with six steps means StartMigration.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen(GetScreenNameByStepNumber(isPrevious ? (_isFoldersSelectedInSource || CurrentScreenNumber <= 4  )? (CurrentScreenNumber - 1) : (CurrentScreenNumber - 2) : (CurrentScreenNumber + 1)));
        }
        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                // A screen name wins over a number. A number above 5 is lowered by one when no
                // folder is picked, so 7 becomes step 6.
                NavigateToScreen(
                    string.IsNullOrEmpty(message.ScreenName)
                    ? GetScreenNameByStepNumber((_isFoldersSelectedInSource || message.ScreenNumber <= 5) ? message.ScreenNumber : (message.ScreenNumber - 1))
                    : GetScreenNameByName(message.ScreenName)
                   );
            }
        }
        /// <summary>
        /// Finds the step with this screen name and parses it, so the name must be among the
        /// current steps. The configuration screen's name stops matching once that step is removed.
        /// </summary>
        private FileSystemContentToTeamsScreen GetScreenNameByName(string name)
        {
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == name).TeamScreenName, out FileSystemContentToTeamsScreen fromTeamsContentScreen);
            return fromTeamsContentScreen;
        }
        /// <summary>
        /// Closing the completion dialog clears the cancellation flag and the report, hides the
        /// dialog and asks for the tab to close without a master item. Closing the failure dialog
        /// only hides it.
        /// </summary>
        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    MigrationConfig.Report = null;
                    MigrationCompleteDialogVisibility = Visibility.Collapsed;
                    EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage
                    {
                        MigrationModule = MigrationModule,
                        ViewModelId = ViewModelId
                    });
                }
                if (message.DialogType == typeof(ActionFailureDialogViewModel))
                {
                    ActionFailureDialogVisibility = Visibility.Collapsed;
                }
            }
        }
        #endregion
    }
}
