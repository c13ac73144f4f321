/*
 * Lists the dead accounts of one site and removes the ticked ones from it. The constructor builds
 * a private site tree and gives it this dialog's ViewModelId. Handle accepts only
 * SiteChangedMessage carrying that id, stores the site in selectedSite and reloads the list
 * through LoadDeadAccounts. DeleteDeadAccounts opens a report before removing the users, updates
 * the report after, shows the outcome and then reloads from the server. Both operations read
 * selectedSite: while it is null, loading yields an empty grid and deleting does nothing.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.DeadAccountDialog
{
    /// <summary>
    /// The dead accounts of a site (users whose accounts no longer resolve): a site tree of its
    /// own on the left, the site's dead accounts for the site chosen in it, and the removal of
    /// the ticked ones from the site.
    /// </summary>
    public class DeadAccountDialogViewModel : SecurityManagerDialogBase, IHandle<SiteChangedMessage>
    {
        /// <summary>
        /// Passed unchanged to every ISecurityManager call this dialog makes; readonly, so it is
        /// fixed at construction.
        /// </summary>
        private readonly Connection _connection;
        /// <summary>
        /// Starts empty rather than null, so the grid binding and the Where in DeleteDeadAccounts
        /// have a collection before any site is chosen.
        /// </summary>
        private BindableCollection<DeadAccount> deadAccounts = new BindableCollection<DeadAccount>();
        private SiteTreeViewModel siteTreeViewModel;
        /// <summary>
        /// Set only in Handle and null until the tree reports a selection; loading and deleting
        /// both test it first.
        /// </summary>
        private Resource selectedSite;

        public DeadAccountDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Connection connection)
            : base(eventAggregator, migrationBaseFactory)
        {
            _connection = connection;
            PopupTitle = "Dead Accounts";
            var explorer = new SiteExplorerBase { MigrationBaseFactory = migrationBaseFactory, MigrationConfig = migrationBaseFactory.MigrationConfig };
            // The tree gets the same ViewModelId that Handle compares against each message, so
            // only selections carrying that id change the site this dialog works on.
            SiteTreeViewModel = new SiteTreeViewModel(migrationBaseFactory, eventAggregator, connection, explorer) { ViewModelId = ViewModelId };
        }

        public SiteTreeViewModel SiteTreeViewModel
        {
            get { return siteTreeViewModel; }
            set { siteTreeViewModel = value; NotifyOfPropertyChange(() => SiteTreeViewModel); }
        }

        public BindableCollection<DeadAccount> DeadAccounts
        {
            get { return deadAccounts; }
            // Loads replace the whole collection instead of clearing it, and this setter's
            // notification makes the grid rebind to the new instance.
            set { deadAccounts = value; NotifyOfPropertyChange(() => DeadAccounts); }
        }

        /// <summary>A selection in this dialog's tree loads that site's dead accounts.</summary>
        public async void Handle(SiteChangedMessage message)
        {
            // Selections from other dialogs' trees reach this handler too and are dropped here.
            if (message.ViewModelId != ViewModelId)
                return;
            selectedSite = message.Resource;
            await LoadDeadAccounts();
        }

        /// <summary>Back: the dialog closes and the screen shows again.</summary>
        public void LeftBtn()
        {
            Close();
        }

        public async void RefreshCollection()
        {
            await LoadDeadAccounts();
        }

        /// <summary>Removes the ticked accounts from the selected site, then reloads the list.</summary>
        public async void DeleteDeadAccounts()
        {
            // Gathered before the guard so the same count drives both the early return and the
            // success text, e.g. three ticked rows give "3 dead account(s) removed from …".
            var users = DeadAccounts.Where(d => d.IsSelected).Select(d => d.SMUser).ToList();
            if (selectedSite == null || users.Count == 0)
                return;
            IsBusy = true;
            try
            {
                // The report is opened before the removal and updated after it. An exception skips
                // UpdateReport and goes to the catch below.
                await CreateReport(SecurityActionType.RemoveMembers);
                using (ISecurityManager securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    bool removed = await securityManager.RemoveUsersFromSite(_connection, selectedSite.SiteUrl, users);
                    // A false result is shown as a partial failure, not raised as an exception.
                    if (removed)
                        NotifySuccess($"{users.Count} dead account(s) removed from {selectedSite.SiteUrl}.", PopupTitle);
                    else
                        NotifyError(null, $"Some dead accounts could not be removed from {selectedSite.SiteUrl}.", PopupTitle);
                }
                await UpdateReport();
            }
            catch (Exception ex)
            {
                NotifyError(ex, ex.Message, PopupTitle);
            }
            finally
            {
                // Runs on success, partial failure and exception alike, so the busy state is
                // cleared and the queued notification is shown in each case.
                IsBusy = false;
                ShowNotification();
            }
            // Outside the try, so the list is re-read even after a caught exception, and removed
            // accounts drop out of the grid.
            await LoadDeadAccounts();
        }

        private async Task LoadDeadAccounts()
        {
            // Cleared first, so a missing site or a failed fetch leaves an empty grid instead of
            // the previous site's accounts.
            DeadAccounts = new BindableCollection<DeadAccount>();
            if (selectedSite == null)
                return;
            IsBusy = true;
            try
            {
                using (ISecurityManager securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    var users = await securityManager.GetDeadAccounts(_connection, selectedSite.SiteUrl);
                    DeadAccounts = new BindableCollection<DeadAccount>(users.Select(u => new DeadAccount { SMUser = u }));
                }
            }
            catch (Exception ex)
            {
                // Load errors are only logged, with no notification, and the grid stays empty.
                MigrationConfig?.Logger?.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
