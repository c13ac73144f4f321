/*
 * Manages the membership of the SharePoint groups chosen in the security manager. It lists the
 * users of the first selected group, adds the people picked in a people picker to every selected
 * group, and removes checked or single users after a confirmation prompt. Members holds User
 * wrappers with per-row IsSelected flags, and the select-all logic and the per-row logic keep
 * IsSelectedAll and IsAnyUserSelected in step through a shared guard field. Adding and deleting
 * both create a report, call ISecurityManager, update the report, show a notification and then
 * reload the list through GetMembers. The constructor does not load members, so GetMembers must be
 * called for the grid to fill.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.SMNotifications;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.CreateGroupMembersDialog
{
    public class CreateGroupMembersDialogViewModel : SecurityManagerDialogBase
    {
        private PeoplePicker membersPeoplePicker;
        private BindableCollection<User> members;
        private bool isAnyUserSelected;
        private bool isSelectedAll;


        public Connection Connection { get; set; }

        public PeoplePicker MembersPeoplePicker
        {
            get { return membersPeoplePicker; }
            set { membersPeoplePicker = value; NotifyOfPropertyChange(() => MembersPeoplePicker); }
        }

        /// <summary>
        /// The groups that add and delete act on; listing members reads only the first entry.
        /// </summary>
        public List<SMGroup> selectedSMGroups { get; set; }

        public BindableCollection<User> Members
        {
            get { return members; }
            set { members = value; NotifyOfPropertyChange(() => Members); }
        }

        public bool IsAnyUserSelected
        {
            get { return isAnyUserSelected; }
            set { isAnyUserSelected = value; NotifyOfPropertyChange(() => IsAnyUserSelected); }
        }

        /// <summary>
        /// Guard held true while SelectAllChecked or UserChecked is running. Without it,
        /// UserChecked setting IsSelectedAll would run SelectAllChecked through the setter and
        /// overwrite every row with the header value.
        /// </summary>
        private bool isSelectAllChecked;

        public bool IsSelectedAll
        {
            get { return isSelectedAll; }
            // SelectAllChecked runs before the change notification, so ticking the header checkbox
            // rewrites all rows. When UserChecked is the caller, the guard turns that call into a
            // no-op.
            set { isSelectedAll = value; SelectAllChecked(value); NotifyOfPropertyChange(() => IsSelectedAll); }
        }

        public CreateGroupMembersDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Connection connection, List<SMGroup> sMGroups,string title ,bool canAddUsersToMultipleGrps = false) : base(eventAggregator, migrationBaseFactory)
        {
            Connection = connection;
            selectedSMGroups = sMGroups;
            this.PopupTitle = title;
            Members = new BindableCollection<User>();
            // The picker searches the site collections of all selected groups, allows multiple
            // picks and returns only SharePoint users.
            MembersPeoplePicker = new PeoplePicker(migrationBaseFactory, connection, sMGroups.Select(g => g.SiteCollectionUrl).ToList(), isMulti: true, principalType: PrincipalType.SPUser);
            PopupHeight = 700;
            FetchResolutionsAndSetPopupMeasuremnets();
        }

        public async Task GetMembers()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("GetMembers: Get Members Started");
                IsAnyUserSelected = false;
                IsBusy = true;
                // Each operation gets a fresh cancellation token.
                InitializeCancellationToken();
                using (ISecurityManager securityMngr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    // Users come from the first selected group only, read from that group's own
                    // site collection URL.
                    var users = await securityMngr.GetGroupUsers(Connection, selectedSMGroups.FirstOrDefault(), selectedSMGroups.FirstOrDefault().SiteCollectionUrl);
                    // The collection is replaced rather than updated, so every row starts
                    // unchecked; this matches IsAnyUserSelected being reset above.
                    this.Members = new BindableCollection<User>(users.Select(user => new User() { SMUser = user }));
                }
            }
            catch (OperationCanceledException ex)
            {
                OperationCancelled();
                NotifyOperationCancelledMsg("Add Members");
                ShowNotification();
                MigrationConfig.Logger.LogException(ex, "");
            }
            catch (Exception ex)
            {
                NotifyError(ex, "", "Error!");
                ShowNotification();
            }
            finally
            {
                // Runs on failure too. If the load threw, Members keeps its previous contents and
                // HasItems reflects those.
                HasItems = Members != null && Members.Count > 0;
                IsBusy = false;
                MigrationConfig.Logger.LogInfoMessage("GetMembers: Get Members Completed");
            }
        }

        public void SelectAllChecked(bool canSelectAll)
        {
            if (!isSelectAllChecked)
            {
                isSelectAllChecked = true;
                foreach (User user in Members)//we dont need a separate seleced all, clear all methods,so we set all rows to true and false when ever wuser selects all or dselects all
                {
                    user.IsSelected = canSelectAll;
                }
                // This is recomputed instead of copied from canSelectAll: selecting all on an
                // empty list leaves IsAnyUserSelected false.
                IsAnyUserSelected = Members.Any(p => p.IsSelected);
                isSelectAllChecked = false;
            }
        }

        public void UserChecked(User user, bool canSelectAll)
        {
            if (!isSelectAllChecked)
            {
                isSelectAllChecked = true;
                user.IsSelected = canSelectAll;
                // True only when no row is unchecked. With three rows, two already checked and the
                // third now checked, the result is true; an empty list also gives true. The
                // setter's call to SelectAllChecked is blocked by the guard.
                IsSelectedAll = !Members.Any(p => !p.IsSelected);
                IsAnyUserSelected = Members.Any(p => p.IsSelected);
                isSelectAllChecked = false;
            }
        }

        /// <summary>
        /// Does nothing when the picker has no selection. The method is async void, so callers
        /// cannot await it, and errors are handled inside.
        /// </summary>
        public async void AddMembers()
        {
            if (MembersPeoplePicker.SelectedItems.Count > 0)
            {
                try
                {
                    MigrationConfig.Logger.LogInfoMessage("AddMembers: Add Members Started");
                    IsLoading = true;
                    InitializeCancellationToken();
                    // The report is created before the service call and updated in the finally
                    // block.
                    await CreateReport(SecurityActionType.AddMembers, SecuritySessionType.Group);
                    bool isSuccess;
                    using (ISecurityManager securityMngr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                    {
                        // Picker items are SMPrincipal; any item that is not an SMUser makes Cast
                        // throw, and the general catch handles it.
                        isSuccess = await securityMngr.AddUsersToGroups(Connection, MembersPeoplePicker.SelectedItems.Cast<SMUser>().ToList(), selectedSMGroups);
                    }
                    if (!isSuccess)
                    {
                        NotifyError(null, SMNotificationMessages.ErrorAddUserToGroups, "Add User(s)", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                    }
                    else
                    {
                        // The picker is cleared only on success, so a failed selection stays in
                        // place.
                        MembersPeoplePicker.SelectedItems = new BindableCollection<SMPrincipal>();
                        NotifySuccess(SMNotificationMessages.SuccessAddUserToGroups, "Add User(s)", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                    }
                }
                catch (OperationCanceledException ex)
                {
                    OperationCancelled();
                    NotifyOperationCancelledMsg("Add Group Members", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                    MigrationConfig.Logger.LogException(ex, "");
                }
                catch (Exception ex)
                {
                    NotifyError(ex, "Unable to add users to the group", PopupTitle, new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                    // The dialog closes on an unexpected error, but the finally block still runs
                    // and reloads the members.
                    Close();
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    // Order: finish the report, show the queued notification, then reload members
                    // from the server before marking the operation completed.
                    await UpdateReport();
                    ShowNotification();
                    // This reflects the list before the reload; GetMembers sets HasItems again
                    // when it finishes.
                    this.HasItems = Members != null && Members.Count > 0;
                    await GetMembers();
                    OperationCompleted();
                    MigrationConfig.Logger.LogInfoMessage("AddMembers: Add Members Completed");
                }
            }
        }

        /// <summary>
        /// A single-row delete goes through the same confirmation and service path with a one-item
        /// list.
        /// </summary>
        public void DeleteMember(User member)
        {
            DeleteMembers(new List<SMUser>() { member.SMUser });
        }

        public void DeleteMembers()
        {
            // Only checked rows are passed; an empty selection still shows the prompt and calls
            // the service.
            DeleteMembers(Members.Where(mem => mem.IsSelected).Select(mem => mem.SMUser).ToList());
        }

        private async void DeleteMembers(List<SMUser> members)
        {
            // Any result other than Ok leaves membership unchanged and skips the reload.
            MetroDialogManager.MetroDialogResult dialogResult = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, "Are you sure you want to remove selected users from the SharePoint group?", 80), this);
            if (dialogResult == MetroDialogManager.MetroDialogResult.Ok)
            {
                try
                {
                    MigrationConfig.Logger.LogInfoMessage("DeleteMembers:Delete Members Started");
                    IsLoading = true;
                    InitializeCancellationToken();
                    bool isSuccess = false;                    
                    using (ISecurityManager securityMngr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                    {
                        await CreateReport(SecurityActionType.RemoveMembers, SecuritySessionType.Group);
                        isSuccess = await securityMngr.DeleteUsersFromGroups(Connection, members, selectedSMGroups);
                    }
                    if (!isSuccess)
                    {
                        NotifyError(null, SMNotificationMessages.ErrorRemoveUserFromGroups, "Remove User(s)", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                    }
                    else
                    {
                        // Group names are joined with " ," into the success message.
                        NotifySuccess(string.Format(SMNotificationMessages.SuccessRemoveUserFromGroup, string.Join(" ,", selectedSMGroups.Select(s => s.Name))), "Remove User(s)", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                    }
                }
                catch (OperationCanceledException ex)
                {
                    OperationCancelled();
                    NotifyOperationCancelledMsg("Remove User(s)", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                    MigrationConfig.Logger.LogException(ex, "");
                }
                catch (Exception ex)
                {
                    NotifyError(ex, string.Format(SMNotificationMessages.ErrorRemoveUserFromGroup, string.Join(" ,", selectedSMGroups.Select(s => s.Name))), "Remove User(s)", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                }
                finally
                {
                    await UpdateReport();
                    ShowNotification();
                    await GetMembers();
                    OperationCompleted();
                    MigrationConfig.Logger.LogInfoMessage("DeleteMembers:Delete Members Started");
                }
            }
        }
        /// <summary>
        /// Clears the single selection first, removes the user, then assigns a new collection built
        /// from the remaining items so SelectedItems is set again.
        /// </summary>
        public void DeleteSelectedUser(SMUser sMUser)
        {
            MembersPeoplePicker.SelectedItem = null;
            MembersPeoplePicker.SelectedItems.Remove(sMUser);
            MembersPeoplePicker.SelectedItems = new BindableCollection<SMPrincipal>(MembersPeoplePicker.SelectedItems);
        }
        /// <summary>
        /// Releasing any key while the search text is empty removes the last picked user. For
        /// example, with A and B picked and the search box empty, a key-up leaves only A.
        /// </summary>
        public void EditorKeyUp()
        {
            if (MembersPeoplePicker.SelectedItems.Count > 0)
            {
                if (string.IsNullOrEmpty(MembersPeoplePicker.SearchText))
                {
                    DeleteSelectedUser(MembersPeoplePicker.SelectedItems.Cast<SMUser>().LastOrDefault());
                }
            }
        }
    }

    /// <summary>
    /// Row wrapper pairing an SMUser with the checkbox state used by the select-all and per-row
    /// logic.
    /// </summary>
    public class User : PropertyChangedBase
    {
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; NotifyOfPropertyChange(() => IsSelected); }
        }

        private SMUser smUser;
        public SMUser SMUser
        {
            get { return smUser; }
            set { smUser = value; NotifyOfPropertyChange(() => SMUser); }
        }
    }
}
