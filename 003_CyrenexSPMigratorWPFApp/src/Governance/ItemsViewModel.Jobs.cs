using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using Cyrenex.SPMigrator.WPF.App.Governance.Scheduled;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// The job-created dialog's "Governance Settings" link (NavigateToGovernanceSettings) opens the
    /// data-collection jobs tab, where the jobs are listed and removed; an open one is brought forward.
    /// </summary>
    public partial class ItemsViewModel : IHandle<NavigateToGovernanceSettings>
    {
        public async void Handle(NavigateToGovernanceSettings message)
        {
            var open = Items.OfType<JobsViewModel>().FirstOrDefault();
            if (open != null)
            {
                ActivateItem(open);
                return;
            }
            var home = Items.OfType<HomeViewModel>().FirstOrDefault();
            if (home == null) return;
            var jobs = new JobsViewModel(EventAggregator, home.GovernanceBaseFactory, DialogManager);
            ActivateItem(jobs);
            await jobs.LoadJobsAsync();
        }
    }
}
