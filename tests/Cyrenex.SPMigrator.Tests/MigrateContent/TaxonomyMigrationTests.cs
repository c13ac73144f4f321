/*
 * Migrates a managed metadata term group between two local SharePoint term stores and then
 * post-checks it, using one config shared by both components. The target already holds part of the
 * group, and the template's behaviour for existing objects is set to merge. The assertions then
 * check that the tree is merged and not duplicated. xUnit runs the constructor and Dispose around
 * each test, so each test gets fresh servers and a fresh report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.MigrateContent
{
    /// <summary>SharePoint migration of managed metadata, as the migration screen's term store tab runs it.</summary>
    public class TaxonomyMigrationTests : IDisposable
    {
        /// <summary>
        /// Each instance advances it by 2, giving the source the first port and the target the
        /// next, for example 10702 and 10703.
        /// </summary>
        private static int _port = 10700;
        private readonly SharePointServer _src;
        private readonly SharePointServer _dest;
        private readonly IContainer _container;
        private readonly MigrationConfigPackage _config;
        private readonly IMigrationBaseFactory _factory;

        public TaxonomyMigrationTests()
        {
            int port = Interlocked.Add(ref _port, 2);
            _src = SharePointServer.Start($"http://127.0.0.1:{port}");
            _dest = SharePointServer.Start($"http://127.0.0.1:{port + 1}");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            _config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.Migration,
                Logger = new SKLogger(Guid.NewGuid()),
                SourceConnection = new Connection { SiteUrl = _src.BaseUrl, RootSiteUrl = _src.BaseUrl, SPVersion = SharePointVersion.O365 },
                DestinationConnection = new Connection { SiteUrl = _dest.BaseUrl, RootSiteUrl = _dest.BaseUrl, SPVersion = SharePointVersion.O365 },
                CurrentSourceWeb = new SKWebInfo(_src.BaseUrl + "/", "Source"),
                CurrentDestinationWeb = new SKWebInfo(_dest.BaseUrl + "/", "Target"),
                Template = new SKMigrationTemplate { SilentModeActionBehaviour = new SilentModeActionBehaviour() }
            };
            // The report must exist before the migrator and the checker append their rows to it.
            _config.InitializeReport();
            // Both the migrator and the post-checker come from this factory, so both write into
            // the same _config report.
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(_config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _src.Stop();
            _dest.Stop();
        }

        // A term group is copied with its term sets and term tree, merging into a group of the same name; the post-check then finds nothing missing.
        [Fact]
        public async Task TermGroupIsCopiedWithItsSetsAndTerms()
        {
            var group = _src.TermStore.AddGroup("Finance");
            var set = group.AddTermSet("Regions", "Sales regions");
            // This builds a two-level tree: France under Europe, with Asia as a sibling of Europe.
            set.AddTerm("Europe").AddTerm("France");
            set.AddTerm("Asia");
            // The target already has Finance, Regions and Europe, so the migration has to merge
            // into them.
            _dest.TermStore.AddGroup("Finance").AddTermSet("Regions").AddTerm("Europe");

            // Merge is what makes the existing group, term set and term get reused instead of
            // skipped or duplicated.
            _config.Template.SilentModeActionBehaviour.SiteObjectExistsBehaviour = SiteObjectExistsBehaviour.MergeSourceWithDestination;
            var groups = new List<SKTermGroup> { new SKTermGroup { Id = group.Id, Name = "Finance" } };
            using (var migrator = _factory.GetInstance<ISKTaxonomyMigrator>())
                await migrator.StartTermGroupsMigration(groups, null, null);
            using (var checker = _factory.GetInstance<ISKTaxonomyPostMigrator>())
                await checker.StartTermGroupPostMigrationCheck(groups, null, null);

            // Single on both the groups and the term sets proves the merge did not create a second
            // Finance group or a second Regions set.
            var copy = _dest.TermStore.Groups.Single().TermSets.Single();
            // The description comes from the source set, even though the target's set was created
            // without one.
            Assert.Equal("Sales regions", copy.Description);
            // The existing Europe is kept and Asia is added after it, so the order is Europe, Asia
            // with no second Europe.
            Assert.Equal(new[] { "Europe", "Asia" }, copy.Terms.Select(t => t.Name));
            // France is placed under the existing Europe term, so the child level is merged too.
            Assert.Equal("France", copy.Terms[0].Terms.Single().Name);
            Assert.All(_config.ReportItems, r => Assert.Equal(ItemMigrationStatus.Success, r.Status));
            // The group already existed on the target, so the first row records an UPDATE rather
            // than a new object.
            Assert.Equal(MigrateAction.UPDATE, _config.ReportItems.First().Action);
        }
    }
}
