/*
 * Tests the Governance add-connection form. In the first test a Caliburn EventAggregator carries
 * two CookieSenderMessages, one with a fresh id and one with the form's own ViewModelId, and the
 * form is expected to save a browser-based connection holding the sent cookie through
 * ConnectionManager. The second test saves a credentials form without a password and expects a
 * validation message naming the field and an empty store.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Governance
{
    /// <summary>
    /// The Governance add-connection form's browser sign-in: the sign-in dialog's CookieSenderMessage for the form saves
    /// the connection with the cookies it captured, and they are read back with it. A form that does not validate says why.
    /// </summary>
    public class AddConnectionBrowserSignInTests
    {
        [Fact]
        public void BrowserSignInSavesTheConnectionWithItsCookies()
        {
            // The server and the temp store are removed in finally, so they are cleaned up even
            // when an assertion fails.
            var sp = SharePointServer.Start("http://127.0.0.1:7471");
            var store = Path.Combine(Path.GetTempPath(), "gov-" + Guid.NewGuid().ToString("N"));
            var builder = new ContainerBuilder();
            builder.RegisterType<SPDataProvider>().As<ISPDataProvider>();
            try
            {
                using (var container = builder.Build())
                {
                    var package = new GovernanceConfigPackage { Logger = new SKLogger(Guid.NewGuid()) };
                    // The factory wraps a lifetime scope that registers the config package, so the
                    // data provider registered above can be resolved together with it.
                    var factory = new GovernanceBaseFactory(container.BeginLifetimeScope(b => b.RegisterInstance(package)), package);
                    var events = new EventAggregator();
                    var connections = new ConnectionManager(store);
                    var form = new AddGovernanceConnectionViewModel(events, null, connections, factory, Guid.NewGuid());
                    form.Initialize(sp.BaseUrl);
                    // Switching to browser-based sign-in before the messages arrive sets the type
                    // the saved connection is expected to carry.
                    form.AuthenticationType = AuthenticationType.BrowserBased;
                    var cookies = new CookieCollection { new Cookie("FedAuth", "t0k3n", "/", "127.0.0.1") };

                    // The first message carries a fresh id rather than the form's ViewModelId; the
                    // second carries the form's own id.
                    events.PublishOnUIThread(new CookieSenderMessage(Guid.NewGuid(), cookies, null) { SiteUrl = sp.BaseUrl });
                    events.PublishOnUIThread(new CookieSenderMessage(form.ViewModelId, cookies, null) { SiteUrl = sp.BaseUrl });
                    // The save may finish off the calling thread, so the test polls the store for
                    // up to ten seconds before asserting.
                    SpinWait.SpinUntil(() => connections.GetAllConnection().Count > 0, 10000);

                    var saved = Assert.Single(connections.GetAllConnection());
                    Assert.Equal((sp.BaseUrl, AuthenticationType.BrowserBased), (saved.SiteUrl, saved.AuthenticationType));
                    var cookie = Assert.Single(saved.Cookies);
                    // The cookie's name and value are expected to survive the save and the
                    // read-back unchanged.
                    Assert.Equal(("FedAuth", "t0k3n"), (cookie.Name, cookie.Value));
                }
            }
            finally
            {
                sp.Stop();
                if (Directory.Exists(store))
                    Directory.Delete(store, true);
            }
        }

        [Fact]
        public async Task SaveWithNoPasswordSaysSoOnTheForm()
        {
            var connections = new ConnectionManager(Path.Combine(Path.GetTempPath(), "gov-" + Guid.NewGuid().ToString("N")));
            // As the connections list's Add opens it: the form as made, credentials sign-in; the PasswordBox left empty.
            var form = new AddGovernanceConnectionViewModel(new EventAggregator(), null, connections, null, Guid.NewGuid());
            form.SearchText = "https://contoso.sharepoint.com/sites/hr";
            form.SearchUserName = "ann@contoso.com";

            await form.Save();

            // The message is expected to name the Password field in quotes, and nothing is stored.
            Assert.Contains("'Password'", form.ErrorMessage);
            Assert.Empty(connections.GetAllConnection());
        }
    }
}
