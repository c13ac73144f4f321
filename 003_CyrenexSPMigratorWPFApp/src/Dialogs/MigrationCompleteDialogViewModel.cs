using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Text.RegularExpressions;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Shown over a migration screen (ParentViewModelId) when a run ends: how it ended and the
    /// report's tallies. Close hides it (the screen then drops the run's report); after a copy or
    /// migration the user may start the post-migration check of the same selection from here.
    /// </summary>
    public class MigrationCompleteDialogViewModel : DialogBase
    {
        public MigrationCompleteDialogViewModel(IEventAggregator eventAggregator, Guid parentViewModelId, ActionType actionType,
            MigrationStatus status, MigrationReport report, bool canStartPostCheck)
        {
            EventAggregator = eventAggregator;
            ParentViewModelId = parentViewModelId;
            ActionType = actionType;
            Status = status;
            CanStartPostCheck = canStartPostCheck && status != MigrationStatus.Cancelled && status != MigrationStatus.Failed;

            var action = ActionName(actionType);
            switch (status)
            {
                case MigrationStatus.Cancelled:
                    CompletionTitle = action + " cancelled";
                    break;
                case MigrationStatus.Failed:
                    CompletionTitle = action + " failed";
                    break;
                case MigrationStatus.CompletedWithErrors:
                    CompletionTitle = action + " completed with errors";
                    break;
                case MigrationStatus.CompletedWithWarnings:
                    CompletionTitle = action + " completed with warnings";
                    break;
                default:
                    CompletionTitle = action + " completed";
                    break;
            }

            if (report != null)
            {
                Success = report.Success;
                Warning = report.Warning;
                Error = report.Error;
                ItemsProcessed = report.ItemsProcessed;
                SizeInMB = Math.Round(report.Size, 2);
                Duration = report.EndTime.HasValue && report.StartTime != default(DateTime)
                    ? (report.EndTime.Value - report.StartTime).ToString(@"hh\:mm\:ss") : string.Empty;
                CompletionMessage = $"{ItemsProcessed} processed: {Success} succeeded, {Warning} warnings, {Error} errors.";
            }
            else
            {
                CompletionMessage = "Find the details of this run in the migration history.";
            }
        }

        public ActionType ActionType { get; }

        public MigrationStatus Status { get; }

        public string CompletionTitle { get; }

        public string CompletionMessage { get; }

        public int Success { get; }

        public int Warning { get; }

        public int Error { get; }

        public int ItemsProcessed { get; }

        public double SizeInMB { get; }

        public string Duration { get; }

        /// <summary>The run was a copy or migration that finished: its post-migration check may be started from here.</summary>
        public bool CanStartPostCheck { get; }

        /// <summary>"CopyPreMigration" reads "Copy pre migration".</summary>
        private static string ActionName(ActionType actionType)
        {
            var words = Regex.Replace(actionType.ToString(), "(?<=[a-z0-9])([A-Z])", " $1").ToLowerInvariant();
            return char.ToUpperInvariant(words[0]) + words.Substring(1);
        }

        /// <summary>Hides the dialog: the parent screen clears the run's report on the CloseDialogMessage.</summary>
        public override void Close()
        {
            EventAggregator?.PublishOnUIThread(new CloseDialogMessage(ParentViewModelId, GetType()));
        }

        /// <summary>Asks the parent screen to check the run just finished; the screen hides this dialog.</summary>
        public void StartPostCheck()
        {
            EventAggregator?.PublishOnUIThread(new StartPostCheckMigrationMessage { ViewModelId = ParentViewModelId });
        }
    }
}
