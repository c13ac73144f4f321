using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsSPResourceExplorer
{
    /// <summary>
    /// The source site step of the SharePoint (and Slack) to Teams wizards: the SharePoint explorer
    /// of the source connection, where one site is picked (SelectedResource) to become a team.
    /// Next moves the wizard (the screen ParentViewModelId) to the step numbered NextScreenNumber.
    /// </summary>
    public class TeamsSPResourceExplorerViewModel : ResourceExplorerViewModel
    {
        /// <summary>The wizard step the Next button moves to.</summary>
        public int NextScreenNumber { get; }

        public TeamsSPResourceExplorerViewModel(IMigrationBaseFactory migrationBaseFactory, Func<Resource, Task<List<Resource>>> loadChildren,
            IEventAggregator eventAggregator, Connection connection, Guid viewModelId, int screenPosition)
            : base(migrationBaseFactory, loadChildren, connection?.SiteUrl, eventAggregator, connection, ResourceExplorerType.Source, ExplorerPosition.Source, viewModelId)
        {
            NextScreenNumber = screenPosition;
            // One site becomes one team.
            AllowMultiResourceSelection = false;
        }

        /// <summary>Reads the connection's root level again (the sites the connection reaches).</summary>
        public Task LoadRootResources()
        {
            return RefreshCollection();
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
        }

        public bool CanNavigateToNextScreen => SelectedResource != null;

        /// <summary>With a site picked, the wizard moves on to the next step.</summary>
        public void NavigateToNextScreen()
        {
            if (SelectedResource == null)
                return;
            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
        }

        public override void NotifyOfPropertyChange(string propertyName = null)
        {
            base.NotifyOfPropertyChange(propertyName);
            if (propertyName == nameof(SelectedResource))
                base.NotifyOfPropertyChange(nameof(CanNavigateToNextScreen));
        }
    }
}
