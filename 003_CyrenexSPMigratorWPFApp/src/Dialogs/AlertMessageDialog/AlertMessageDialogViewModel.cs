using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AlertMessageDialog
{
    /// <summary>
    /// Configures one migration alert rule: who is mailed (To, CC), for which migration kinds and
    /// on which ending. Save closes with Ok only when the rule is complete; the Settings screen
    /// then stores it. Editing keeps the rule's ID in RuleId; a new rule has none.
    /// </summary>
    public class AlertMessageDialogViewModel : MetroDialogViewModel
    {
        /// <summary>
        /// The migration kinds a rule may watch, as the screens and scheduled runs stamp them on their
        /// reports: e.g. the export screen's ExportToFileSystem (a scheduled export's Export), the Alfresco
        /// screens' Alfresco, the InfoPath, database export and bulk edit sheet import/export screens' own
        /// and the Teams/Slack screens' and scheduled runs' own.
        /// </summary>
        private static readonly MigrationModule[] AlertableTypes =
        {
            MigrationModule.MigrateSiteObjects, MigrationModule.MigrateContent, MigrationModule.Export, MigrationModule.ExportToFileSystem,
            MigrationModule.Import, MigrationModule.ExcelImport, MigrationModule.ImportWithExternalMetadata,
            MigrationModule.BulkMetaDataUpdate, MigrationModule.BulkImport, MigrationModule.BulkExport, MigrationModule.Alfresco,
            MigrationModule.InfoPathForms, MigrationModule.SourceToTargetDatabase,
            MigrationModule.DropboxToMO365, MigrationModule.OneDriveToMO365, MigrationModule.BoxToMO365, MigrationModule.GoogleDriveToMO365,
            MigrationModule.SPToTeams, MigrationModule.TeamToTeams, MigrationModule.TeamToTeamsContent, MigrationModule.FileSystemToTeams, MigrationModule.FileSystemToTeamsContent,
            MigrationModule.SlackToTeams, MigrationModule.SlackToTeamsContent, MigrationModule.SlackToTeamsDM,
            MigrationModule.SlackUserMessages, MigrationModule.SlackPrivateChannels
        };

        private string toAddress;
        private string ccAddress;
        private MigrationConclusion status = MigrationConclusion.Completed;
        private string errorMessage;

        public AlertMessageDialogViewModel(MigrationConfigPackage migrationConfig)
            : this(null, migrationConfig)
        {
        }

        public AlertMessageDialogViewModel(Alert alert, MigrationConfigPackage migrationConfig)
        {
            MigrationConfig = migrationConfig;
            RuleId = alert?.ID;
            ToAddress = alert?.ToAddress;
            CCAddress = alert?.CCAddress;
            if (alert != null)
                Status = alert.Status;
            var watched = alert?.MigrationTypes ?? new List<MigrationModule>();
            MigrationTypeOptions = new BindableCollection<MigrationTypeOption>(
                AlertableTypes.Select(t => new MigrationTypeOption(t, watched.Contains(t))));
        }

        private MigrationConfigPackage MigrationConfig { get; }

        /// <summary>The ID of the rule being edited; null for a new rule.</summary>
        public string RuleId { get; }

        public string ToAddress
        {
            get { return toAddress; }
            set { toAddress = value; NotifyOfPropertyChange(() => ToAddress); }
        }

        public string CCAddress
        {
            get { return ccAddress; }
            set { ccAddress = value; NotifyOfPropertyChange(() => CCAddress); }
        }

        /// <summary>The migration ending the rule mails on.</summary>
        public MigrationConclusion Status
        {
            get { return status; }
            set { status = value; NotifyOfPropertyChange(() => Status); }
        }

        public IReadOnlyList<MigrationConclusion> Statuses { get; } = new[]
        {
            MigrationConclusion.Completed, MigrationConclusion.CompletedWithWarnings,
            MigrationConclusion.CompletedWithErrors, MigrationConclusion.Failed, MigrationConclusion.Cancelled
        };

        public BindableCollection<MigrationTypeOption> MigrationTypeOptions { get; }

        /// <summary>The ticked migration kinds.</summary>
        public IEnumerable<MigrationModule> MigrationModules => MigrationTypeOptions.Where(o => o.IsSelected).Select(o => o.Module);

        /// <summary>The ticked kinds' names, as the rule list shows them.</summary>
        public string Modules => string.Join(", ", MigrationModules);

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        public void Save()
        {
            if (string.IsNullOrWhiteSpace(ToAddress))
                ErrorMessage = "Enter the address the alert is sent to";
            else if (!MigrationModules.Any())
                ErrorMessage = "Select at least one migration";
            else
            {
                ErrorMessage = string.Empty;
                MigrationConfig?.Logger?.LogInfoMessage("[AlertMessageDialog]: alert rule for " + Modules + " on " + Status);
                Continue();
            }
        }
    }
}
