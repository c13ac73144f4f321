using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.FileSystemConfigExplorer
{
    /// <summary>
    /// The file system to Teams plan step: each folder picked in the source becomes a team of the
    /// same name, and each of its sub-folders a channel (a folder without sub-folders becomes the
    /// team's General channel). A channel's id is its local folder, which the job uploads. The
    /// teams and their channels are edited in the channel list below it, which also moves on.
    /// </summary>
    public class FSTeamsConfigurationViewModel : BaseWidgetScreen
    {
        private readonly List<FileInformation> _selectedResources;
        private BindableCollection<TeamResourceViewModel> fileSystemResources = new BindableCollection<TeamResourceViewModel>();
        private FSChannelConfigurationViewModel fSChannelConfigurationViewModel;

        public BindableCollection<TeamResourceViewModel> FileSystemResources
        {
            get => fileSystemResources;
            set { fileSystemResources = value; NotifyOfPropertyChange(() => FileSystemResources); }
        }

        public FSChannelConfigurationViewModel FSChannelConfigurationViewModel
        {
            get => fSChannelConfigurationViewModel;
            set { fSChannelConfigurationViewModel = value; NotifyOfPropertyChange(() => FSChannelConfigurationViewModel); }
        }

        public FSTeamsConfigurationViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory,
            Guid parentId, int nextScreenNumber, List<FileInformation> selectedResources)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            NextScreenNumber = nextScreenNumber;
            _selectedResources = selectedResources ?? new List<FileInformation>();
        }

        /// <summary>
        /// Builds one team per picked folder (files picked on their own are skipped: a team needs
        /// a folder); reading the sub-folders runs off the UI thread. The channel list gets every
        /// team's channels and moves the wizard on to nextScreenNumber.
        /// </summary>
        public async Task LoadResources()
        {
            try
            {
                SetBusy(true, "Loading folders...");
                var teams = await Task.Run(() => _selectedResources
                    .Where(s => !string.IsNullOrEmpty(s.Path) && Directory.Exists(s.Path))
                    .Select(CreateTeam).ToList());
                FileSystemResources = new BindableCollection<TeamResourceViewModel>(teams);
                HasItems = FileSystemResources.Count > 0;
                FSChannelConfigurationViewModel = new FSChannelConfigurationViewModel(EventAggregator, MigrationBaseFactory, ParentViewModelId,
                    teams.SelectMany(t => t.Channels).ToList(), false, NextScreenNumber)
                {
                    TeamResources = FileSystemResources,
                    CanEditRows = true
                };
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
            }
            finally
            {
                SetBusy(false);
            }
        }

        private TeamResourceViewModel CreateTeam(FileInformation folder)
        {
            var subFolders = new DirectoryInfo(folder.Path).GetDirectories();
            var channels = subFolders.Length > 0
                ? subFolders.Select(d => CreateChannel(d.Name, d.FullName)).ToList()
                : new List<ChannelResource> { CreateChannel("General", folder.Path) };
            var team = new TeamResourceViewModel
            {
                Team = new SKTenantGroup { Id = folder.Path, DisplayName = folder.Name, MailNickName = ToAlias(folder.Name) },
                DestName = folder.Name,
                Description = folder.Name,
                KindOfTeam = KindOfTeam.Private,
                GroupAlias = ToAlias(folder.Name),
                Channels = channels
            };
            UpdateActionDescription(team);
            return team;
        }

        private static ChannelResource CreateChannel(string name, string path)
        {
            var channel = new ChannelResource
            {
                Resource = new SKChannel { Id = path, DisplayName = name },
                DestName = name,
                KindOfChannel = KindOfChannel.Regular,
                // The job makes each sub-folder a channel of the team.
                FSObjectMigrateAs = SPObjectMigrateAs.CreateNewChannel
            };
            TeamsModuleValidator.UpdateActionMessage(channel);
            return channel;
        }

        /// <summary>A group alias takes only letters, digits and _ ' . - ; other characters are dropped.</summary>
        private static string ToAlias(string name)
        {
            var alias = Regex.Replace(name ?? string.Empty, "[^a-zA-Z0-9_'.-]", string.Empty);
            return alias.Length > 64 ? alias.Substring(0, 64) : alias;
        }

        private void UpdateActionDescription(TeamResourceViewModel team)
        {
            team.ActionDescription = team.CanMigrate
                ? $"Migrate folder “{team.Team.DisplayName}” as Team “{team.DestName}” with “{team.KindOfTeam}” privacy level and Group alias as “{team.GroupAlias}”"
                : $"Skip the folder “{team.Team.DisplayName}” from the migration";
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
            FSChannelConfigurationViewModel?.ClearSearchText();
        }
    }
}
