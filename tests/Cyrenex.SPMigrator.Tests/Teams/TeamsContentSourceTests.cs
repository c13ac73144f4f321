/*
 * Checks two URL lookups the Teams content wizards rely on, against a local SharePoint server:
 * which site collection a folder URL belongs to, and which library is a team site's default one.
 * The constructor starts the server on a fresh port and builds a connection whose site and root
 * URLs are both the server's base. It keeps the connection and the config package, so tests can
 * build services both directly and through the factory.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Teams
{
    /// <summary>
    /// Where the Teams content wizards read a channel's files: a private channel's own site
    /// collection, and a team site's default document library, against the SharePoint stand-in.
    /// </summary>
    public class TeamsContentSourceTests : IDisposable
    {
        private static int _port = 20300;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        private readonly IMigrationBaseFactory _factory;
        private readonly Connection _connection;
        private readonly MigrationConfigPackage _config;

        public TeamsContentSourceTests()
        {
            int port = Interlocked.Increment(ref _port);
            _sp = SharePointServer.Start($"http://127.0.0.1:{port}");
            // Site and root are the same server, so every web the tests add sits under this root.
            _connection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 };
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            _config = new MigrationConfigPackage { Logger = new SKLogger(Guid.NewGuid()), SourceConnection = _connection };
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(_config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
        }

        [Fact]
        public void ChannelFolderResolvesToItsSiteCollectionNotItsSubWeb()
        {
            // The second web nests inside the first, so the folder path below could match either
            // one.
            _sp.AddWeb("/sites/team-secret", "Team - Secret");
            _sp.AddWeb("/sites/team-secret/archive", "Archive");
            using (var service = new SKWebService(_connection, _sp.BaseUrl, _config))
                Assert.Equal(_sp.BaseUrl + "/sites/team-secret", service.GetSiteUrl(_sp.BaseUrl + "/sites/team-secret/archive/Shared Documents/Secret"));
        }

        [Fact]
        public async Task TeamSiteLibraryIsSharedDocumentsEvenWhenAnotherLibraryComesFirst()
        {
            var site = _sp.AddWeb("/sites/team", "Team");
            // A library added first means a lookup that took the first library it found would
            // return Assets.
            site.AddList("Assets", "Assets", true);
            site.AddList("Documents", "Shared Documents", true);
            using (var provider = new SPDataProvider(_connection, _sp.BaseUrl + "/sites/team", _factory))
                Assert.Equal(_sp.BaseUrl + "/sites/team/Shared Documents", await provider.GetSharePointSiteDocumentLibraryUrl(_sp.BaseUrl + "/sites/team", new MicrosoftConnection()));
        }
    }
}
