/*
 * Hosts a jobs list inside a dialog. The constructor builds a JobsViewModel from the aggregator,
 * factory and dialog manager it receives, marks it as opened from the schedule view and loads the
 * given jobs into it.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using Cyrenex.SPMigrator.WPF.App.Governance.Scheduled;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    public class JobsDialogViewModel : DialogBase
    {
        #region Declarations and Properties

        private JobsViewModel jobsViewModel;

        public JobsViewModel JobsViewModel
        {
            get { return jobsViewModel; }
            set
            {
                jobsViewModel = value;
                NotifyOfPropertyChange(() => JobsViewModel);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The jobs list is passed straight on to InitializeJobs; this dialog keeps no reference of
        /// its own to it.
        /// </summary>
        public JobsDialogViewModel(IEventAggregator eventAggregator, IGovernanceBaseFactory governanceBaseFactory
            , IMetroDialogManager dialogManager, List<ScheduleJobView> jobs)
        {
            // The object initializer sets IsFromScheduleView before InitializeJobs runs, so that
            // call already sees the flag.
            JobsViewModel = new JobsViewModel(eventAggregator, governanceBaseFactory, dialogManager)
            {
                IsFromScheduleView = true,
            };
            JobsViewModel.InitializeJobs(jobs);
        }

        #endregion
    }
}
