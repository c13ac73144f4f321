/*
 * Lists the external users of one site, then makes the ticked ones site collection administrators
 * or removes them from the site. A private site tree is created with this dialog's ViewModelId,
 * and Handle reacts only to SiteChangedMessage carrying that id by storing the site and calling
 * LoadExternalUsers. AddAdmins and DeleteUsers follow the same sequence: collect the ticked users,
 * open a report, call the security manager, report the outcome, clear the busy state, show the
 * notification and reload the list. selectedSite is the state they share; while it is null,
 * loading clears the grid and both actions return at once.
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

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ExternalUsersDialog
{
    /// <summary>
    /// The external (guest) users of a site: a site tree of its own on the left, the external
    /// users of the site chosen in it, the ticked ones made site collection administrators or
    /// removed from the site.
    /// </summary>
    public class ExternalUsersDialogViewModel : SecurityManagerDialogBase, IHandle<SiteChangedMessage>
    {
        /// <summary>
        /// Given unchanged to every security-manager call made here.
        /// </summary>
        private readonly Connection _connection;
        /// <summary>
        /// Non-null from the start, so the selection queries in AddAdmins and DeleteUsers work
        /// before the first load.
        /// </summary>
        private BindableCollection<ExternalUser> externalUsers = new BindableCollection<ExternalUser>();
        private SiteTreeViewModel siteTreeViewModel;
        /// <summary>
        /// Null until a matching SiteChangedMessage arrives; each action and each load checks it
        /// before touching the server.
        /// </summary>
        private Resource selectedSite;

        public ExternalUsersDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Connection connection)
            : base(eventAggregator, migrationBaseFactory)
        {
            _connection = connection;
            PopupTitle = "External Users";
            var explorer = new SiteExplorerBase { MigrationBaseFactory = migrationBaseFactory, MigrationConfig = migrationBaseFactory.MigrationConfig };
            // The tree shares the id that Handle compares against, so only selections carrying
            // this dialog's id are acted on.
            SiteTreeViewModel = new SiteTreeViewModel(migrationBaseFactory, eventAggregator, connection, explorer) { ViewModelId = ViewModelId };
        }

        public SiteTreeViewModel SiteTreeViewModel
        {
            get { return siteTreeViewModel; }
            set { siteTreeViewModel = value; NotifyOfPropertyChange(() => SiteTreeViewModel); }
        }

        public BindableCollection<ExternalUser> ExternalUsers
        {
            get { return externalUsers; }
            set { externalUsers = value; NotifyOfPropertyChange(() => ExternalUsers); }
        }

        /// <summary>A selection in this dialog's tree loads that site's external users.</summary>
        public async void Handle(SiteChangedMessage message)
        {
            // Drops selections that carry another dialog's id.
            if (message.ViewModelId != ViewModelId)
                return;
            selectedSite = message.Resource;
            await LoadExternalUsers();
        }

        /// <summary>Back: the dialog closes and the screen shows again.</summary>
        public void LeftBtn()
        {
            Close();
        }

        public async void RefreshCollection()
        {
            await LoadExternalUsers();
        }

        /// <summary>Makes the ticked users administrators of the selected site's site collection, then reloads the list.</summary>
        public async void AddAdmins()
        {
            // Projected to the underlying users before the guard; no ticked rows or no site means
            // nothing is sent and no report is created.
            var users = ExternalUsers.Where(d => d.IsSelected).Select(d => d.SMUser).ToList();
            if (selectedSite == null || users.Count == 0)
                return;
            IsBusy = true;
            try
            {
                // Promotion to administrator is recorded under the AddMembers action type.
                await CreateReport(SecurityActionType.AddMembers);
                using (ISecurityManager securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    // The false case is reported with the fixed AddAdminError text rather than an
                    // exception.
                    if (await securityManager.AddSiteCollectionAdmins(_connection, selectedSite.SiteUrl, users))
                        NotifySuccess(Constant.AddAdminSuccess, PopupTitle);
                    else
                        NotifyError(null, Constant.AddAdminError, PopupTitle);
                }
                await UpdateReport();
            }
            catch (Exception ex)
            {
                // Unlike DeleteUsers, the user sees the fixed AddAdminException text here, not
                // ex.Message.
                NotifyError(ex, Constant.AddAdminException, PopupTitle);
            }
            finally
            {
                IsBusy = false;
                ShowNotification();
            }
            // Re-reads the site's external users after the notification, even when the call
            // failed.
            await LoadExternalUsers();
        }

        /// <summary>Removes the ticked accounts from the selected site, then reloads the list.</summary>
        public async void DeleteUsers()
        {
            // The count taken here also fills the success message, e.g. two ticked rows give "2
            // external user(s) removed from …".
            var users = ExternalUsers.Where(d => d.IsSelected).Select(d => d.SMUser).ToList();
            if (selectedSite == null || users.Count == 0)
                return;
            IsBusy = true;
            try
            {
                await CreateReport(SecurityActionType.RemoveMembers);
                using (ISecurityManager securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    // The removed users are the ticked ones collected above, sent as one batch for
                    // the selected site.
                    bool removed = await securityManager.RemoveUsersFromSite(_connection, selectedSite.SiteUrl, users);
                    if (removed)
                        NotifySuccess($"{users.Count} external user(s) removed from {selectedSite.SiteUrl}.", PopupTitle);
                    else
                        NotifyError(null, $"Some external users could not be removed from {selectedSite.SiteUrl}.", PopupTitle);
                }
                await UpdateReport();
            }
            catch (Exception ex)
            {
                NotifyError(ex, ex.Message, PopupTitle);
            }
            finally
            {
                // Executes whether the removal succeeded, partly failed or threw, so the dialog
                // never stays busy.
                IsBusy = false;
                ShowNotification();
            }
            // Reloads so removed guests leave the grid.
            await LoadExternalUsers();
        }

        private async Task LoadExternalUsers()
        {
            // Cleared before the null check, so a missing site or a failed request leaves an empty
            // grid, not the previous site's users.
            ExternalUsers = new BindableCollection<ExternalUser>();
            if (selectedSite == null)
                return;
            IsBusy = true;
            try
            {
                using (ISecurityManager securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    var users = await securityManager.GetExternalUsers(_connection, selectedSite.SiteUrl);
                    // Each returned user is wrapped in a new row, so earlier ticks do not carry
                    // over after a reload.
                    ExternalUsers = new BindableCollection<ExternalUser>(users.Select(u => new ExternalUser { SMUser = u }));
                }
            }
            catch (Exception ex)
            {
                // Load failures are logged only; the user gets no notification.
                MigrationConfig?.Logger?.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
