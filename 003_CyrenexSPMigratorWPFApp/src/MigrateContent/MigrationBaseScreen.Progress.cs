using Cyrenex.SPMigrator.Helper.Logger;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrationBaseScreen
    {
        private Visibility progressBarVisibility = Visibility.Collapsed;
        private int siteObjectCount;
        private int success;
        private int warning;
        private int error;

        /// <summary>The run's log (the screen's MigrationConfig keeps it).</summary>
        protected ISKLogger Logger => MigrationConfig?.Logger;

        /// <summary>The screen's progress bar; a screen hides it when its run or check ends.</summary>
        public Visibility ProgressBarVisibility
        {
            get { return progressBarVisibility; }
            set { progressBarVisibility = value; NotifyOfPropertyChange(() => ProgressBarVisibility); }
        }

        /// <summary>The site objects (or, in an import, the items) the run has processed.</summary>
        public int SiteObjectCount
        {
            get => siteObjectCount;
            set { siteObjectCount = value; NotifyOfPropertyChange(() => SiteObjectCount); }
        }

        /// <summary>The running totals of the report rows the screen's run has saved.</summary>
        public int Success
        {
            get { return success; }
            set { success = value; NotifyOfPropertyChange(() => Success); }
        }

        public int Warning
        {
            get { return warning; }
            set { warning = value; NotifyOfPropertyChange(() => Warning); }
        }

        public int Error
        {
            get { return error; }
            set { error = value; NotifyOfPropertyChange(() => Error); }
        }

        /// <summary>
        /// The screen follows the run's report after each saved row: the totals of successful,
        /// warned and failed rows. Nothing changes while no report exists.
        /// </summary>
        protected virtual void UpdateUI()
        {
            var report = MigrationConfig?.Report;
            if (report == null)
                return;
            Success = report.Success;
            Warning = report.Warning;
            Error = report.Error;
        }
    }
}
