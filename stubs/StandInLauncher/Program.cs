// Starts the program with the stand-ins of the servers it calls, in one process. The product's own classes start
// no stand-in; this launcher starts each one where the program looks for it, then runs the program (App.Main)
// with the program's own configuration file (Cyrenex.SPMigrator.WPF.App.exe.config):
// - SharePoint and Alfresco answer in this process (the program finds them by a connection's URL:
//   SharePointServer.At, AlfrescoServer.At), at SharePointUrl and AlfrescoUrl, which a connection names; a browser
//   sign-in finds SharePoint's sign-in page over HTTP at SharePointUrl;
// - the HTTP ones listen on this machine at the addresses the program's settings name: the Microsoft identity
//   platform (IdentitySettings.Authority, OneDrive's AuthBaseUrl), Microsoft Graph with OneDrive
//   (GraphSettings.BaseUrl, OneDrive's ApiBaseUrl), Slack (SlackSettings.BaseUrl), Box, Dropbox and Google Drive
//   (CloudConfig) and the update server ("UpdateServerUrl", else VersionInfo.ServerUrl), whose latest release is
//   the program's own version (SKConstant.CurrentVersion); the mail server listens where MailSettings points and
//   keeps each mail in the folder Mail beside this program. A setting that points away from this machine names a
//   real server, so no stand-in is started for it.
// Each holds what a new tenant or account holds, nothing more: the tenant's root site collection with its
// Documents library, and one user who can sign in (UserName, Password).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using AlfrescoHost;
using CloudStorageHost;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Deployment;
using Cyrenex.SPMigrator.Slack;
using GraphHost;
using IdentityHost;
using MailHost;
using SharePointHost;
using SlackHost;
using UpdateHost;

namespace StandInLauncher
{
    public static class Program
    {
        /// <summary>The one account of every stand-in (the SharePoint stand-in's signed-in account is this one too).</summary>
        public const string UserName = "admin@contoso.com";
        public const string Password = "admin";
        public const string DisplayName = "Admin";
        /// <summary>The Alfresco repository's administrator, as a new repository has it.</summary>
        public const string AlfrescoUser = "admin";
        /// <summary>The SharePoint tenant's root site collection (Graph's sites/root names it too).</summary>
        public const string SharePointUrl = "http://127.0.0.1:7810";
        public const string AlfrescoUrl = "http://127.0.0.1:8080/alfresco";

        [STAThread]
        public static void Main()
        {
            // Before any setting is read: the program's settings, as when it runs alone.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cyrenex.SPMigrator.WPF.App.exe.config"));
            StartStandIns();
            Application.ResourceAssembly = typeof(Cyrenex.SPMigrator.WPF.App.App).Assembly;
            Cyrenex.SPMigrator.WPF.App.App.Main();
        }

        private static void StartStandIns()
        {
            var sharePoint = SharePointServer.Start(SharePointUrl).Listen();
            sharePoint.CurrentUserLoginName = "i:0#.f|membership|" + UserName;
            sharePoint.Webs[0].AddList("Documents", "Shared Documents", true);
            sharePoint.Webs[0].AddRoleAssignment(sharePoint.AddUser(sharePoint.CurrentUserLoginName, DisplayName, UserName), "Full Control");

            var alfresco = AlfrescoServer.Start(AlfrescoUrl);
            alfresco.Accounts[AlfrescoUser] = Password;
            alfresco.People.Add(new AlfrescoPersonRecord { Id = AlfrescoUser, FirstName = DisplayName, Email = UserName });

            string tenantId = null;
            foreach (string url in OnThisMachine(GraphSettings.BaseUrl, CloudConfig.OneDriveConfig.ApiBaseUrl))
            {
                var graph = GraphServer.Start(url);
                graph.SharePointRootUrl = sharePoint.BaseUrl;
                graph.AddDirectoryRole("Global Administrator", (string)graph.AddUser(DisplayName, UserName)["id"]);
                tenantId = tenantId ?? (string)graph.Items("organization")[0]["id"];
            }

            foreach (string url in OnThisMachine(IdentitySettings.Authority, CloudConfig.OneDriveConfig.AuthBaseUrl))
            {
                var identity = IdentityServer.Start(url);
                identity.AddAccount(UserName, Password, DisplayName, tenantId);
                // The program's app registrations, each with the permissions its sign-in asks for.
                foreach (var app in Enum.GetValues(typeof(AuthenticationModule)).Cast<AuthenticationModule>().GroupBy(IdentitySettings.ClientId))
                    identity.AddApplication(app.Key, app.SelectMany(m => MicrosoftConnection.OAuth(m, default(MigrationModule)).Scopes).Distinct());
                identity.AddApplication(CloudConfig.OneDriveConfig.ClientId, CloudConfig.OneDriveConfig.Scopes
                    .Split(new[] { '+', ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(s => s != "offline_access").Select(s => OAuth2.GraphResource + "/" + s));
            }

            foreach (string url in OnThisMachine(SlackSettings.BaseUrl))
            {
                var slack = SlackServer.Start(url);
                slack.SignInUserId = (string)slack.AddUser(DisplayName, UserName, true)["id"];
                slack.AddConversation("general", memberIds: slack.SignInUserId);
            }

            foreach (string url in OnThisMachine(CloudConfig.BoxConfig.ApiBaseUrl))
            {
                var box = BoxServer.Start(url);
                box.DefaultUserId = box.AddUser(DisplayName, UserName, "admin");
            }
            foreach (string url in OnThisMachine(CloudConfig.DropboxConfig.ApiBaseUrl))
                DropboxServer.Start(url).DefaultUserId = UserName;
            foreach (string url in OnThisMachine(CloudConfig.GoogleDriveConfig.ApiBaseUrl))
            {
                var drive = GoogleDriveServer.Start(url);
                drive.DefaultUserId = UserName;
                drive.About["name"] = drive.About["user"]["displayName"] = DisplayName;
                drive.About["user"]["emailAddress"] = UserName;
            }

            foreach (string url in OnThisMachine(ConfigurationManager.AppSettings["UpdateServerUrl"] ?? VersionInfo.ServerUrl))
                UpdateServer.Start(url).LatestVersion = SKConstant.CurrentVersion.ToString();

            if (OnThisMachine($"smtp://{MailSettings.Host}:{MailSettings.Port}").Any())
                MailServer.Start(MailSettings.Host, MailSettings.Port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mail"));
        }

        /// <summary>The addresses on this machine among urls, one for each authority (one server answers there).</summary>
        private static IEnumerable<string> OnThisMachine(params string[] urls)
        {
            return urls.Where(u => Uri.TryCreate(u, UriKind.Absolute, out var uri) && uri.IsLoopback)
                       .GroupBy(u => new Uri(u).GetLeftPart(UriPartial.Authority), StringComparer.OrdinalIgnoreCase)
                       .Select(g => g.First());
        }
    }
}
