using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TreeViewResourceExplorer
{
    /// <summary>
    /// The channels of an existing team (the team resource given), read through the Teams data
    /// provider with the destination connection's Microsoft account; one channel is picked
    /// (SelectedResource) to receive the site's content. Picking another resets the later steps
    /// of the wizard (ParentViewModelId).
    /// </summary>
    public class TreeViewResourceExplorerViewModel : BaseWidgetScreen
    {
        private readonly Resource _team;
        private BindableCollection<ResourceNode> resources = new BindableCollection<ResourceNode>();
        private ResourceNode selectedResource;

        public TreeViewResourceExplorerViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator,
            Resource team, Guid parentId)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            _team = team;
        }

        public BindableCollection<ResourceNode> Resources
        {
            get { return resources; }
            set { resources = value; NotifyOfPropertyChange(() => Resources); }
        }

        public ResourceNode SelectedResource
        {
            get { return selectedResource; }
            set
            {
                selectedResource = value;
                EventAggregator?.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = 4, ViewModelId = ParentViewModelId });
                NotifyOfPropertyChange(() => SelectedResource);
            }
        }

        /// <summary>Reads the team's channels; the first one (General) is picked.</summary>
        public async Task PrepareResourceExplorerAsync()
        {
            var connection = MigrationConfig?.DestinationConnection?.MicrosoftConnections?.FirstOrDefault();
            using (var provider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
            {
                var channels = await provider.GetChannels(connection, _team.ID);
                Resources = new BindableCollection<ResourceNode>(channels.Select(c => new ResourceNode(new Resource
                {
                    ID = c.Id,
                    Name = c.DisplayName,
                    Description = c.Description,
                    Url = c.Url,
                    NodeType = SharePointSiteObject.CHANNEL
                }, null, true)));
            }
            HasItems = Resources.Count > 0;
            selectedResource = Resources.FirstOrDefault();
            NotifyOfPropertyChange(() => SelectedResource);
        }

        /// <summary>The channel a node lies in: the topmost node above it (the node itself for a channel).</summary>
        public ResourceNode GetRootResource(ResourceNode node)
        {
            while (node?.Parent != null)
                node = node.Parent;
            return node;
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
        }
    }
}
