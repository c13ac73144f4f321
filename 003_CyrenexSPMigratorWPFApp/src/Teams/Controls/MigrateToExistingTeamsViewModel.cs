/*
 * View model for placing a selected resource into an existing destination team, with a
 * MigrateAsNewChannel switch and a channel name. The constructor takes the destination connection
 * from the factory's migration config and seeds NewChannelName with the source site name.
 * TeamsResourceExplorer stays null until PrepareTeamResourceExplorer is awaited, so the code that
 * touches it checks for null first. Changing the mode or the name publishes a
 * ResetTeamValuesMessage for screen 4 of the parent. ValidateChannelName fills the error and
 * warning texts.
 */
using AutoMapper;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TreeViewResourceExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    public class MigrateToExistingTeamsViewModel : BaseWidgetScreen
    {
        private SPMigrator.Helper.Common.Connection destinationConnection;

        public SPMigrator.Helper.Common.Connection DestinationConnection
        {
            get { return destinationConnection; }
            set { destinationConnection = value; NotifyOfPropertyChange(() => DestinationConnection); }
        }

        private string teamName;

        public string TeamName
        {
            get { return teamName; }
            set { teamName = value; NotifyOfPropertyChange(() => TeamName); }
        }

        private Resource selectedResource;

        public Resource SelectedResource
        {
            get { return selectedResource; }
            set { selectedResource = value; NotifyOfPropertyChange(() => SelectedResource); }
        }
        /// <summary>
        /// Set through the field, so the setter's search clearing and reset message do not run at
        /// construction.
        /// </summary>
        private bool migrateAsNewChannel = true;

        public bool MigrateAsNewChannel
        {
            get { return migrateAsNewChannel; }
            // Every assignment, even of the same value, clears the explorer's search text if an
            // explorer exists and publishes a reset before notifying.
            set { migrateAsNewChannel = value;
                TeamsResourceExplorer?.ClearSearchText();
                EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = 4, ViewModelId = this.ParentViewModelId});
                NotifyOfPropertyChange(() => MigrateAsNewChannel);
            }
        }

        private string newChannelName;

        public string NewChannelName
        {
            get { return newChannelName; }
            // The constructor assigns this, so creating the view model already publishes one
            // ResetTeamValuesMessage.
            set { newChannelName = value;
                EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = 4, ViewModelId = this.ParentViewModelId });
                NotifyOfPropertyChange(()=> NewChannelName); 
            }
        }

        private TreeViewResourceExplorerViewModel teamsResourceExplorer;

        public TreeViewResourceExplorerViewModel TeamsResourceExplorer
        {
            get { return teamsResourceExplorer; }
            set { teamsResourceExplorer = value; NotifyOfPropertyChange(() => TeamsResourceExplorer); }
        }

        private BindableCollection<SPMigrator.WPF.App.Controls.ResourceNode> resources;

        public BindableCollection<SPMigrator.WPF.App.Controls.ResourceNode> Resources
        {
            get { return resources; }
            set { resources = value; NotifyOfPropertyChange(() => Resources); }
        }
        private string channelErrorMessage;

        public string ChannelErrorMessage
        {
            get { return channelErrorMessage; }
            set { channelErrorMessage = value; NotifyOfPropertyChange(() => ChannelErrorMessage); }
        }
        private string channelWarningMessage;

        public string ChannelWarningMessage
        {
            get { return channelWarningMessage; }
            set { channelWarningMessage = value; NotifyOfPropertyChange(() => ChannelWarningMessage); }
        }

         /// <summary>
         /// Reads through MigrationBaseFactory, so it relies on the base constructor having stored
         /// the factory. SourceConnection must be non-null because its SiteName is read.
         /// </summary>
         public MigrateToExistingTeamsViewModel(IEventAggregator eventAggregator,
            IMigrationBaseFactory migrationBaseFactory, Resource resource, Guid parentVMid)
            : base(eventAggregator, migrationBaseFactory, parentVMid)
        {
            DestinationConnection = MigrationBaseFactory.MigrationConfig.DestinationConnection;
            SelectedResource = resource;
            NewChannelName =MigrationBaseFactory.MigrationConfig.SourceConnection.SiteName;
        }

        public async Task PrepareTeamResourceExplorer()
        {
            // Each call replaces any previous explorer with a new one for SelectedResource. Its
            // Resources are what ValidateChannelName searches for name clashes.
            TeamsResourceExplorer = new TreeViewResourceExplorerViewModel(MigrationBaseFactory, EventAggregator,
                SelectedResource, ParentViewModelId);
            await TeamsResourceExplorer.PrepareResourceExplorerAsync();
        }

        /// <summary>
        /// Appends one clause per failed rule to the "Channel name" prefix, and flag_channel
        /// inserts "and" between clauses. channelName must not be null. The empty char array makes
        /// TrimStart strip leading white space only. Example: a 51-character name starting with "_"
        /// yields "Channel name cannot exceed 50 characters and can't start with an (_) or (.) and
        /// can`t end with (.) ".
        /// </summary>
        public void ValidateChannelName(string channelName)
        {
            var name = channelName.TrimStart(System.Array.Empty<char>());
            var flag_channel = false; //to detect when to include and
            this.ChannelErrorMessage = @"Channel name";

            if (string.IsNullOrEmpty(name))
            {
                this.ChannelErrorMessage += @" is required ";
                flag_channel = true;
            }

            // Length is measured after leading white space is removed, so trailing spaces still
            // count toward 50.
            if (name.Length > 50)
            {
                if (flag_channel) this.ChannelErrorMessage += @"and";
                this.ChannelErrorMessage += @" cannot exceed 50 characters ";
                flag_channel = true;
            }

            if (name.EndsWith(".") || name.StartsWith(".") || name.StartsWith("_"))
            {
                if (flag_channel) this.ChannelErrorMessage += @"and";
                this.ChannelErrorMessage += @" can't start with an (_) or (.) and can`t end with (.) ";
                flag_channel = true;
            }

            // The message lists the keywords as fixed text and is not built from
            // RestrictedChannelNames.
            if (TeamsConstant.RestrictedChannelNames.Any(l => name.EqualInvariant(l)))
            {
                if (flag_channel) this.ChannelErrorMessage += @"and";
                this.ChannelErrorMessage +=
                    @" can't be any of the following blocked keywords: forms, CON, CONIN$, CONOUT$, PRN, AUX, NUL, COM0 to COM9, LPT0 to LPT9, desktop.ini, _vti";
                flag_channel = true;
            }

            if (TeamsConstant.ChannelBlockedCharacters.Any(s => name.Contains(s)))
            {
                if (flag_channel) this.ChannelErrorMessage += @"and";
                this.ChannelErrorMessage += @" doesn't support following characters: ~#%&*{}+/\:<>?|'""..";

                flag_channel = true;
            }

            // With no failed rule, the prefix is dropped and the error becomes empty.
            if(!flag_channel) this.ChannelErrorMessage = string.Empty;

            // This check runs apart from the errors and matches the untrimmed argument, so a name
            // can pass validation and still warn of merging into an existing channel.
            if(TeamsResourceExplorer != null && TeamsResourceExplorer.Resources.Any(s => s.Resource.Name.EqualInvariant(channelName))) 
                this.ChannelWarningMessage = @"Channel with same name already exists at destination. Proceeding further will merge the contents with the existing channel.";
            else
                this.ChannelWarningMessage = string.Empty;

        }
    }
}
