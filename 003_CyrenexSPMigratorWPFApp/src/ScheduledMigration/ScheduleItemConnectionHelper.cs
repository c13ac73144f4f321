/*
 * Checks whether the access-token connections stored in a scheduled Teams-bound job have expired,
 * and raises a toast when they have. The job's config JSON is deserialized and given its own
 * Autofac child scope, and the history manager is pointed at it to look up the master job id. Each
 * relevant connection is tested through CheckConnectionExpiredAndGetNotification, which wraps
 * ConnectionHelper.IsExpired. The config is then written back into the item. A toast goes out at
 * most once per calendar day per item, and that send date is saved through the history manager.
 * The method returns true whenever an expired connection was found, whether or not a toast was
 * sent.
 */
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications.NotificationManager;
using System;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    public class ScheduleItemConnectionHelper
    {
        public ScheduleItemConnectionHelper()
        { }

        public async Task<bool> IsTeamJobConnectionCookiesExpired(ScheduledItem item)
        {
            MigrationConfigPackage config = JsonConvert.DeserializeObject<MigrationConfigPackage>(item.MigrationConfig);

            // A child scope registers this job's config both as itself and as CyrenexBaseConfig,
            // so services resolved from that scope use this job's settings.
            config.Scope = IoC.Get<ILifetimeScope>().BeginLifetimeScope(builder => { builder.RegisterInstance(config); builder.RegisterInstance(config).As<CyrenexBaseConfig>(); });

            Notification notification = null;
            IMigrationHistoryManager migrationHistoryManager = IoC.Get<IMigrationHistoryManager>();
            migrationHistoryManager.CyrenexBaseConfig = config;

            // The master job id is fetched before the checks so it can appear in every message.
            int masterJobId = await migrationHistoryManager.GetScheduledMasterJobIdAsync(item.Id.ToString(), item.MigrationModule);
            switch (item.MigrationModule)
            {
                case MigrationModule.SpToTeams:
                    if (config.SourceConnection != null
                            && config.SourceConnection.AuthenticationType == AuthenticationType.AccessToken)
                    {
                        // For SharePoint-to-Teams jobs, the source is a plain Connection
                        // identified by its SiteUrl; destinations use the first Microsoft
                        // connection, identified by its DisplayableId.
                        notification = await CheckConnectionExpiredAndGetNotification(item.Name,
                            GetReauthenticateMsg(masterJobId, config.SourceConnection.SiteUrl),
                            ExplorerPosition.Left, config, connection: config.SourceConnection);
                    }

                    if (config.DestinationConnection != null
                        && config.DestinationConnection.AuthenticationType == AuthenticationType.AccessToken)
                    {
                        // Indexes the first Microsoft connection, so the list is expected to hold
                        // at least one entry.
                        MicrosoftConnection connection = config.DestinationConnection.MicrosoftConnections[0];
                        // The "??" keeps the source's notification only when the destination is
                        // not expired. When both are expired, the destination's message is the one
                        // that is sent.
                        notification = (await CheckConnectionExpiredAndGetNotification(item.Name,
                            GetReauthenticateMsg(masterJobId, connection.DisplayableId),
                            ExplorerPosition.Right, config, microsoftConnection: connection)) ?? notification;
                    }
                    // Stores the config back on the item after the checks. Modules without a case
                    // skip this step and always return false.
                    item.MigrationConfig = JsonConvert.SerializeObject(config);
                    break;
                case MigrationModule.TeamsToTeams:
                case MigrationModule.TeamsToTeamsCustom:
                    if (config.SourceConnection != null &&
                        config.SourceConnection.AuthenticationType == AuthenticationType.AccessToken)
                    {
                        MicrosoftConnection connection = config.SourceConnection.MicrosoftConnections[0];
                        notification = await CheckConnectionExpiredAndGetNotification(item.Name,
                            GetReauthenticateMsg(masterJobId, connection.DisplayableId),
                            ExplorerPosition.Left, config, microsoftConnection: connection);
                    }

                    if (config.DestinationConnection != null &&
                        config.DestinationConnection.AuthenticationType == AuthenticationType.AccessToken)
                    {
                        MicrosoftConnection connection = config.DestinationConnection.MicrosoftConnections[0];
                        notification = (await CheckConnectionExpiredAndGetNotification(item.Name,
                            GetReauthenticateMsg(masterJobId, connection.DisplayableId),
                            ExplorerPosition.Right, config, microsoftConnection: connection)) ?? notification;
                    }
                    item.MigrationConfig = JsonConvert.SerializeObject(config);
                    break;
                case MigrationModule.SlackToTeams:
                case MigrationModule.SlackToTeamsDelta:
                    if (config.DestinationConnection != null &&
                config.DestinationConnection.AuthenticationType == AuthenticationType.AccessToken)
                    {
                        MicrosoftConnection connection = config.DestinationConnection.MicrosoftConnections[0];
                        notification = await CheckConnectionExpiredAndGetNotification(item.Name,
                            GetReauthenticateMsg(masterJobId, connection.DisplayableId),
                            ExplorerPosition.Right, config, microsoftConnection: connection);
                    }
                    item.MigrationConfig = JsonConvert.SerializeObject(config);
                    break;
            }

            if (notification != null)
            {
                // Compares dates only. A send on any earlier day falls before 23:00 of the
                // previous day, so the check passes. A send earlier today does not pass, so at
                // most one toast goes out per day.
                if (item.LastSendNotificationDate.Date < DateTime.Now.Date.AddHours(-1))
                {
                    notification.Message += " ";
                    notification.MasterJobId = masterJobId;
                    notification.ScheduledItemId = item.Id;
                    SendNotification(notification);
                    // The item is updated and persisted only when a toast was attempted, which
                    // keeps the daily limit in place across runs.
                    item.LastSendNotificationDate = DateTime.Now;
                    await migrationHistoryManager.UpdateScheduledItemAsync(item);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// For example, master job id 42 and connection info "X" give "This job requires
        /// re-authentication and the master jobId is 42 (X)".
        /// </summary>
        private string GetReauthenticateMsg(int masterJobId, string connectionInfo)
        {
            return $"{"This job requires re-authentication and the master jobId is"} {masterJobId} ({connectionInfo})";
        }

        private async Task<Notification> CheckConnectionExpiredAndGetNotification(string title,
            string message,
            ExplorerPosition explorerPosition,
            MigrationConfigPackage config,
            Connection connection = null,
            MicrosoftConnection microsoftConnection = null)
        {
            var notification = new Notification
            {
                NotificationType = NotificationType.Error,
                ModuleType = NotificationModuleType.Scheduled,
                Time = DateTime.Now
            };

            // The logger of the current client context is copied onto the job config before the
            // expiry check.
            config.Logger = MigratorClientContext.Current.CyrenexBaseConfig.Logger;

            try
            {
                notification.Title = title;
                notification.ExplorerPosition = explorerPosition;
                ConnectionHelper connectionHelper = new ConnectionHelper();
                bool isExpired;
                // When both a Connection and a MicrosoftConnection are passed, the Connection is
                // checked and the other is ignored.
                if (connection != null)
                    isExpired = await connectionHelper.IsExpired(connection, config);
                else
                    isExpired = await connectionHelper.IsExpired(microsoftConnection, config);

                if (isExpired)
                {
                    notification.Message = message;
                    return notification;
                }

                return null;
            }
            catch (Exception)
            {
                notification.Message = message;
                return notification;
            }
        }

        private void SendNotification(Notification notification)
        {
            try
            {
                INotificationManager notificationManager = IoC.Get<INotificationManager>();

                notificationManager.NotifyScheduledItemToast(notification);
            }
            catch (Exception exc)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(exc, "");
            }
        }
    }
}
