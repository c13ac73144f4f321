using Caliburn.Micro;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// What the wizard screens (SharePoint, file system, Slack and Teams to Teams) ask of their base
    /// before each step: the connections' browser sign-in still valid, the Microsoft 365 account able
    /// to reach Teams, the source web's details, and the failure shown to the user.
    /// </summary>
    public partial class MigrationBaseScreen
    {
        private IConnectionManager connectionsManager;

        /// <summary>The saved connections (the screen's connection manager unless a screen sets its own).</summary>
        protected IConnectionManager ConnectionsManager
        {
            get => connectionsManager ?? ConnectionManager;
            set => connectionsManager = value;
        }

        /// <summary>The run's turbo setting, as the wizard screens name it.</summary>
        public bool IsTurboMode
        {
            get => IsTurbo;
            set => IsTurbo = value;
        }

        /// <summary>Shows the failure to the user (the screen's exception message), with the given text when there is one.</summary>
        public void ShowExceptionDetails(Exception ex, string message = null)
        {
            if (ex != null)
                MigrationConfig?.Logger?.LogException(ex);
            EventAggregator?.PublishOnUIThread(new ExceptionPublishMessage
            {
                ViewModelId = MigrationConfig?.Id ?? ViewModelId,
                Exception = ex ?? new InvalidOperationException(message),
                ExceptionMsg = message ?? ex?.GetExceptionMessage()
            });
        }

        /// <summary>
        /// True when the SharePoint connection signed in through the browser and its sign-in cookies
        /// have run out: the user is told to sign in again (the step does not go on).
        /// </summary>
        public Task<bool> IsBrowserAuthCookiesExpired(Connection connection, MigrationConfigPackage migrationConfig)
        {
            bool browserSignIn = connection != null && (connection.AuthenticationType == AuthenticationType.BrowserAuth
                || connection.AuthenticationType == AuthenticationType.BrowserBased);
            return Task.FromResult(browserSignIn && Expired(connection.Cookies, connection.SiteUrl, migrationConfig));
        }

        /// <summary>The same check for a Microsoft 365 (Teams) connection signed in through the browser.</summary>
        public Task<bool> IsBrowserAuthCookiesExpired(MicrosoftConnection connection, MigrationConfigPackage migrationConfig)
        {
            bool browserSignIn = connection != null && (connection.AuthenticationType == AuthenticationType.BrowserAuth
                || connection.AuthenticationType == AuthenticationType.BrowserBased);
            return Task.FromResult(browserSignIn && Expired(connection.Cookies, connection.TenantName ?? connection.DisplayableId, migrationConfig));
        }

        /// <summary>No cookies, or any cookie expired (flagged or past its date), means the sign-in ran out.</summary>
        private bool Expired(List<Cookie> cookies, string name, MigrationConfigPackage migrationConfig)
        {
            bool expired = cookies == null || cookies.Count == 0
                || cookies.Any(c => c.Expired || (c.Expires != DateTime.MinValue && c.Expires <= DateTime.Now));
            if (expired)
            {
                (migrationConfig ?? MigrationConfig)?.Logger?.LogInfoMessage($"The browser sign-in of {name} has expired.");
                ShowExceptionDetails(null, $"The browser sign-in of '{name}' has expired. Please sign in again.");
            }
            return expired;
        }

        /// <summary>
        /// True when the Microsoft 365 account reaches Microsoft Teams (Graph answers the tenant's
        /// teams); a refusal (no Teams licence or no consent) is shown to the user and gives false.
        /// </summary>
        public async Task<bool> CheckTeamsHasLicense(MicrosoftConnection connection)
        {
            if (connection == null)
                return false;
            try
            {
                using (var client = new TeamsClient(connection, MigrationConfig))
                    await client.GetCollectionAsync("teams");
                return true;
            }
            catch (GraphRequestException ex) when (ex.StatusCode == HttpStatusCode.Forbidden || ex.StatusCode == HttpStatusCode.Unauthorized
                || ex.StatusCode == HttpStatusCode.NotFound)
            {
                ShowExceptionDetails(ex, $"The account '{connection.DisplayableId}' has no Microsoft Teams licence or access in its tenant.");
                return false;
            }
        }

        /// <summary>
        /// Whether the Microsoft 365 account signed in with accessToken holds a tenant admin role
        /// (Global or Teams Administrator, read from Graph me/memberOf): the private channel and
        /// chat wizards post as other users only for an admin. Otherwise the user is told why.
        /// </summary>
        public async Task<bool> CheckTeamsHasAdminPrivileges(string accessToken)
        {
            try
            {
                using (var client = new GraphBaseClient(new MicrosoftConnection { PrivateAccessToken = accessToken }, MigrationConfig))
                {
                    var roles = await client.GetCollectionAsync("me/memberOf");
                    if (roles.Any(r => ((string)r["@odata.type"] ?? string.Empty).EndsWith("directoryRole", StringComparison.OrdinalIgnoreCase)
                                       && AdminRoles.Contains((string)r["displayName"] ?? string.Empty, StringComparer.OrdinalIgnoreCase)))
                        return true;
                }
            }
            catch (GraphRequestException ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            ShowExceptionDetails(new UnauthorizedAccessException("Not a tenant administrator."),
                "The Microsoft 365 account is not a Global or Teams administrator of its tenant, which this migration needs.");
            return false;
        }

        private static readonly string[] AdminRoles = { "Global Administrator", "Company Administrator", "Teams Administrator", "Teams Service Administrator" };

        /// <summary>The web at siteUrl (id, name, address) read with the connection.</summary>
        public async Task<Resource> GetCurrentWeb(Connection connection, string siteUrl)
        {
            using (var client = new SKClient(connection, siteUrl, MigrationConfig))
                return (await Task.Run(() => client.GetSiteAndWeb())).Item2;
        }

        private int partiallyCopied;

        /// <summary>The run's partly copied items, as the Teams wizards' progress shows them.</summary>
        public int PartiallyCopied
        {
            get => partiallyCopied;
            set { partiallyCopied = value; NotifyOfPropertyChange(() => PartiallyCopied); }
        }

        /// <summary>
        /// Saves the Teams wizard run's report: the first save (SaveMode.INSERT and its names) stores
        /// it with this screen as correlation id and keeps it as the current session; later saves
        /// update it (a run stopped for low disk space ends as cancelled). Failures are logged only,
        /// so a report never stops the run.
        /// </summary>
        protected async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            try
            {
                if (e.SaveMode == SaveMode.INSERT)
                {
                    e.Report.CorrelationId = ViewModelId;
                    e.Report.IsTurboMode = IsTurbo;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    CurrentMigrationSession = e.Report;
                }
                else
                {
                    if (IsDataLow)
                        e.Report.Status = MigrationConclusion.Cancelled;
                    await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>A failed row of the run's report: what failed (message), the action and the object kind.</summary>
        protected void LogError(string message, MigrateAction action, SharePointSiteObject spObject)
        {
            var item = new TransferredItem
            {
                Date = DateTime.Now,
                Action = action,
                Details = message,
                Title = message,
                Status = ItemMigrationStatus.Failed,
                SPObject = spObject,
                Type = SKConstant.SiteObjectTypes.TryGetValue(spObject, out var type) ? type : spObject.ToString()
            };
            MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs
            {
                Item = item,
                ReportId = MigrationConfig.Report?.Id ?? Guid.Empty,
                SaveMode = SaveMode.Error
            });
        }
    }
}
