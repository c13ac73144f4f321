/*
 * Checks that a list copy run the way a scheduled job runs it lands under the title named in its
 * copy options. Each instance starts a source and a destination SharePointServer on a pair of
 * ports, plus an Autofac container from MigrationServicesModule; Dispose stops all three. The test
 * adds a list with one item at the source and builds a MigrationConfigPackage whose ListCopyOption
 * renames that single list. It resolves ISKListMigrator through a factory scoped to that config,
 * then checks the destination list's title and item count.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Scheduling
{
    /// <summary>
    /// A scheduled list job (the list copy screen's, run by the scheduled run's StartMigration through
    /// ISKListMigrator.StartListMigration) copies its single list under the title the copy options name.
    /// </summary>
    public class ScheduledListRenameTests : IDisposable
    {
        /// <summary>
        /// Each instance reserves two ports. The first instance uses 24702 for the source and 24703
        /// for the destination.
        /// </summary>
        private static int _port = 24700;
        private readonly SharePointServer _src;
        private readonly SharePointServer _dest;
        private readonly IContainer _container;

        public ScheduledListRenameTests()
        {
            // Interlocked.Add returns the new value, so port and port + 1 both belong to this
            // instance alone.
            int port = Interlocked.Add(ref _port, 2);
            _src = SharePointServer.Start($"http://127.0.0.1:{port}");
            _dest = SharePointServer.Start($"http://127.0.0.1:{port + 1}");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _src.Stop();
            _dest.Stop();
        }

        [Fact]
        public async Task ScheduledListCopyLandsUnderItsNewName()
        {
            // The list lives at Lists/Tasks; the copy is looked up by that same URL at the
            // destination.
            var tasks = _src.Webs[0].AddList("Tasks", "Lists/Tasks", false);
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "first" });
            // IsListContent copies the items as well as the list, and Title is the name the copy
            // must carry.
            var option = new ListCopyOption { IsListContent = true, IsSingleList = true, Title = "Work Items" };
            var config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.MigrateSiteObjects,
                Logger = new SKLogger(Guid.NewGuid()),
                SourceConnection = new Connection { SiteUrl = _src.BaseUrl, RootSiteUrl = _src.BaseUrl, SPVersion = SharePointVersion.O365 },
                DestinationConnection = new Connection { SiteUrl = _dest.BaseUrl, RootSiteUrl = _dest.BaseUrl, SPVersion = SharePointVersion.O365 },
                CurrentSourceWeb = new SKWebInfo(_src.BaseUrl + "/", "Root", _src.Webs[0].Id.ToString()),
                CurrentDestinationWeb = new SKWebInfo(_dest.BaseUrl + "/", "Root", _dest.Webs[0].Id.ToString()),
                Template = new SKMigrationTemplate { ListCopyOption = option, SilentModeActionBehaviour = new SilentModeActionBehaviour() }
            };
            // The child scope registers this config, so the factory's migrator runs against it.
            var factory = _container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();

            using (var migrator = factory.GetInstance<ISKListMigrator>())
                await migrator.StartListMigration(new List<string> { tasks.Id.ToString() });

            var copy = _dest.Webs[0].GetListByUrl("Lists/Tasks");
            // The copy keeps the source URL but takes the new title. Its one item is the one added
            // at the source.
            Assert.Equal("Work Items", copy.Title);
            Assert.Single(copy.Items);
        }
    }
}
