using Caliburn.Micro;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// The run tabs of the scheduling section: a due job (the ScheduledItem the home tab's tick
    /// publishes) opens a ScheduledMigrationViewModel tab that runs it through the migrators of its
    /// module; a stored run or a live one is shown in such a tab too. Joining this part starts the
    /// minute timer.
    /// </summary>
    public partial class ScheduledMigrationItemsViewModel :
        IHandle<ScheduledItem>,
        IHandle<OpenScheduledSession>,
        IHandle<OpenMigrationScheduleMessage>,
        IHandle<OpenScheduledSessionReport>
    {
        partial void JoinJobRunner()
        {
            StartScheduler();
        }

        /// <summary>A due job: a new tab runs it (the tab is not brought forward over the user's).</summary>
        public async void Handle(ScheduledItem message)
        {
            if (message == null)
                return;
            try
            {
                var run = this.GetInstance<ScheduledMigrationViewModel>();
                run.ScheduledItem = message;
                run.Title = message.Name;
                Items.Add(run);
                await RunAsync(run);
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Each module goes to the run of the screen that schedules it; the SharePoint copies (list,
        /// library, web, site collection by the job's SharePointObect) are the default. Two screens
        /// share a module: the Slack conversations wizard saves SlackToTeams jobs whose source items
        /// are chats (each with its ChatType), and the sheet-rows import saves Import jobs whose
        /// SharePointObect is Import (the file system import's are MigrationScheduler).
        /// </summary>
        private static Task RunAsync(ScheduledMigrationViewModel run)
        {
            switch (run.ScheduledItem.MigrationModule)
            {
                case MigrationModule.SlackToTeams when IsChatsJob(run.ScheduledItem):
                case MigrationModule.SlackUserMessages:
                    return run.StartSlackToTeamsChatsMigrationAsync();
                case MigrationModule.SlackPrivateChannels:
                    return run.StartSlackContentToTeamsAsync();
                case MigrationModule.Import when run.ScheduledItem.SharePointObect == SharePointSiteObject.Import:
                    return run.StartImportFromExcel();
                case MigrationModule.ExportToFileSystem:
                    return run.StartExport();
                case MigrationModule.SPToTeams:
                    return run.StartSharePointToTeamsMigration();
                case MigrationModule.TeamToTeams:
                    return run.StartTeamsToTeamsMigrationAsync();
                case MigrationModule.TeamToTeamsContent:
                    return run.StartTeamsToTeamsContentMigrationAsync();
                case MigrationModule.SlackToTeams:
                    return run.StartSlackToTeamsMigrationAsync();
                case MigrationModule.SlackToTeamsContent:
                    return run.StartSlackContentToTeamsAsync();
                case MigrationModule.SlackToTeamsDM:
                    return run.StartSlackToTeamsChatsMigrationAsync();
                case MigrationModule.FileSystemToTeams:
                    return run.StartFStoTeamsMigrationAsync();
                case MigrationModule.FileSystemToTeamsContent:
                    return run.StartFSContentToTeamsMigrataionAsync();
                case MigrationModule.FileSystem:
                case MigrationModule.Import:
                    return run.StartImport();
                case MigrationModule.ExcelImport:
                    return run.StartImportFromExcel();
                case MigrationModule.ImportWithExternalMetadata:
                    return run.StartMetadaExcelImport();
                case MigrationModule.Export:
                    return run.StartExport();
                default:
                    return run.StartMigration();
            }
        }

        /// <summary>A job whose source items are a list of chats (the Slack conversations wizard's).</summary>
        private static bool IsChatsJob(ScheduledItem item)
        {
            return JToken.Parse(item.SelectedSourceItems ?? "null") is JArray chats && chats.Children<JObject>().Any(c => c["ChatType"] != null);
        }

        /// <summary>A stored run of a job: its tab (or a new one showing its report) comes forward.</summary>
        public void Handle(OpenScheduledSession message)
        {
            if (message?.ScheduledItem == null)
                return;
            var open = Items.OfType<ScheduledMigrationViewModel>()
                .FirstOrDefault(t => t.ScheduledHistory != null && message.ScheduledHistory != null && t.ScheduledHistory.Id == message.ScheduledHistory.Id);
            if (open == null)
            {
                open = this.GetInstance<ScheduledMigrationViewModel>();
                open.ScheduledItem = message.ScheduledItem;
                open.ScheduledHistory = message.ScheduledHistory;
                open.Title = message.ScheduledItem.Name;
            }
            ActivateItem(open);
        }

        /// <summary>A master job's live run: the tab running that job comes forward.</summary>
        public void Handle(OpenMigrationScheduleMessage message)
        {
            var open = Items.OfType<ScheduledMigrationViewModel>()
                .FirstOrDefault(t => t.ScheduledItem?.Id == message?.ScheduledItem?.Id && t.IsMigrationInProgress);
            if (open != null)
                ActivateItem(open);
        }

        /// <summary>
        /// The report of a run: the open tab showing that session comes forward, else the run with
        /// that report is looked up and opened in a new tab (as OpenScheduledSession does).
        /// </summary>
        public async void Handle(OpenScheduledSessionReport message)
        {
            var open = Items.OfType<ScheduledMigrationViewModel>().FirstOrDefault(t => message != null && (t.ScheduledHistory?.ReportId ?? t.ScheduledItem?.ReportId) == message.ReportId);
            if (open != null)
            {
                ActivateItem(open);
                return;
            }
            try
            {
                var history = IoC.Get<IMigrationHistoryManager>();
                var run = message == null ? null : (await history.GetScheduledHistoriesAsync()).FirstOrDefault(r => r.ReportId == message.ReportId);
                if (run != null)
                    Handle(new OpenScheduledSession(await history.GetScheduledItemAsync(run.ScheduledItemId), run.ToHistory()));
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }
    }
}
