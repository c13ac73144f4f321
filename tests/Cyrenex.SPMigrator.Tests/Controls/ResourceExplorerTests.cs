/*
 * Drives the site explorer view model as a destination explorer, with a stub child loader and a
 * real event aggregator. It checks that only one node stays selected and that entering a web sets
 * WebId and clears the selection. It also checks that opening a library publishes a message, which
 * the subscribed screen receives with the screen ID and the current site URL.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Controls
{
    /// <summary>The SharePoint site explorer of the migration screens: entering a web, picking nodes, opening a list.</summary>
    public class ResourceExplorerTests
    {
        /// <summary>
        /// Records the last message received so the test can inspect what the explorer published.
        /// </summary>
        private class ListOpened : IHandle<FetchListItemsMessage>
        {
            public FetchListItemsMessage Message;
            public void Handle(FetchListItemsMessage message) => Message = message;
        }

        private static Task<List<Resource>> Children(Resource parent)
        {
            // A null parent stands for the top level; every level returns a web, a library and a
            // list, in that order.
            var url = parent?.SiteUrl ?? "http://127.0.0.1/sites/a";
            // The web's ID depends on the URL length: at the top it is web-24 and inside Sub it is
            // web-28, so each level's web has its own ID.
            return Task.FromResult(new List<Resource>
            {
                new Resource(SharePointSiteObject.Web) { ID = "web-" + url.Length, Name = "Sub", SiteUrl = url + "/sub" },
                new Resource(SharePointSiteObject.Library) { ID = "lib", Name = "Documents", SiteUrl = url },
                new Resource(SharePointSiteObject.List) { ID = "list", Name = "Tasks", SiteUrl = url }
            });
        }

        [Fact]
        public async Task DestinationKeepsOneNodeEnteredWebGivesWebIdAndOpenedListReachesScreen()
        {
            var events = new EventAggregator();
            var screen = new ListOpened();
            events.Subscribe(screen);
            var screenId = Guid.NewGuid();
            var target = new ResourceExplorerViewModel(null, Children, "http://127.0.0.1/sites/a", events, null,
                ResourceExplorerType.Migration, ExplorerPosition.Destination, screenId);

            Assert.False(target.AllowMultiResourceSelection);
            // Offering all three nodes must still leave exactly one selected, the first.
            target.OnResourcesSelected(new List<ResourceNode>(target.RawResources));
            Assert.Single(target.SelectedResources);
            Assert.Same(target.RawResources[0], target.SelectedResource);

            await target.DrillDown(target.RawResources[0]);
            // Entering the web makes it the active parent, and its resource ID becomes WebId.
            Assert.Equal(target.ActiveParent.Resource.ID, target.WebId);
            Assert.Empty(target.SelectedResources);

            var library = target.RawResources[1];
            // Drilling into a library does not enter it but publishes FetchListItemsMessage to the
            // subscribers.
            await target.DrillDown(library);
            Assert.Equal(screenId, screen.Message.ViewModelId);
            // The message carries DestinationExplorer, a different member from the Destination
            // passed to the constructor.
            Assert.Equal(ExplorerPosition.DestinationExplorer, screen.Message.ExplorerPosition);
            Assert.Same(library.Resource, screen.Message.List);
            // The site URL is that of the web entered above, not the starting one.
            Assert.Equal("http://127.0.0.1/sites/a/sub", screen.Message.CurrentSiteUrl);
        }
    }
}
