/*
 * Drives a dialog that assigns a SharePoint site's Visitors, Members and Owners groups. Each role
 * either uses one of the site's existing groups or gets a new group under a typed name, and each
 * takes its users from its own people picker. For a single site, the constructor starts loading
 * the site's groups, its current default groups and the current user, then preselects groups and
 * proposes new names; for several sites nothing is loaded. SetUpGroups checks the choices with
 * ValidateGroups, builds one SKAssociatedGroups and passes it to the security manager. Bound
 * fields are validated through IDataErrorInfo using the same validator, which is gated by the
 * isDirty flag.
 */
using AutoMapper;
using FluentValidation;
using FluentValidation.Results;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.SetUpDefaultGroupsDialog
{
    public class SetUpDefaultGroupsDialogViewModel : SecurityManagerDialogBase, IDataErrorInfo
    {
        #region Properties  
        /// <summary>
        /// To check if new visitors group should be created or an existing group should be selected.
        /// </summary>
        private bool isNewVisitorsGroup;  
        /// <summary>
        /// When true, SetUpGroups builds a new group from VisitorsNewGroupName and marks it as not
        /// existing; when false it sends SelectedVisitorsGrp, which ValidateGroups requires to be
        /// non-null.
        /// </summary>
        public bool IsNewVisitorsGroup
        {
            get { return isNewVisitorsGroup; }
            set { isNewVisitorsGroup = value; NotifyOfPropertyChange(() => IsNewVisitorsGroup); }
        }

        /// <summary>
        /// To check if new members group should be created or an existing group should be selected.
        /// </summary>
        private bool isNewMembersGroup;
        /// <summary>
        /// Same role as IsNewVisitorsGroup for the Members group, paired with MembersNewGroupName
        /// and SelectedMembersGrp.
        /// </summary>
        public bool IsNewMembersGroup
        {
            get { return isNewMembersGroup; }
            set { isNewMembersGroup = value; NotifyOfPropertyChange(() => IsNewMembersGroup); }
        }

        /// <summary>
        /// To check if new owners group should be created or an existing group should be selected.
        /// </summary>
        private bool isNewOwnersGroup;
        /// <summary>
        /// Same role as IsNewVisitorsGroup for the Owners group, paired with OwnersNewGroupName and
        /// SelectedOwnersGrp.
        /// </summary>
        public bool IsNewOwnersGroup
        {
            get { return isNewOwnersGroup; }
            set { isNewOwnersGroup = value; NotifyOfPropertyChange(() => IsNewOwnersGroup); }
        }

        /// <summary>
        /// New Owners group name (When IsNewOwnersGroup is true) 
        /// </summary> 
        private string ownersNewGroupName;
        public string OwnersNewGroupName
        {
            get { return ownersNewGroupName; }
            set { ownersNewGroupName = value; NotifyOfPropertyChange(() => OwnersNewGroupName); }
        }

        /// <summary>
        /// New Members group name (When IsNewMembersGroup is true) 
        /// </summary>
        private string membersNewGroupName;
        public string MembersNewGroupName
        {
            get { return membersNewGroupName; }
            set { membersNewGroupName = value; NotifyOfPropertyChange(() => MembersNewGroupName); }
        }

        /// <summary>
        ///  New Visitors group name (When IsNewVisitorsGroup is true) 
        /// </summary>
        private string visitorsNewGroupName;
        public string VisitorsNewGroupName
        {
            get { return visitorsNewGroupName; }
            set { visitorsNewGroupName = value; NotifyOfPropertyChange(() => VisitorsNewGroupName); }
        }

        /// <summary>
        /// Connection object to create client context.
        /// </summary>
        public Connection Connection { get; set; }

        /// <summary>
        /// Site selected to configure default groups.
        /// </summary>
        private Resource selectedResource;
        /// <summary>
        /// Always the first of the sites passed to the constructor; its SiteUrl and Name feed every
        /// server call, the proposed group names and the descriptions of new groups.
        /// </summary>
        public Resource SelectedSite
        {
            get { return selectedResource; }
            set { selectedResource = value; NotifyOfPropertyChange(() => SelectedSite); }
        }

        /// <summary>
        /// Displays the users selected in Visitors group.
        /// </summary>
        private string visitorsGrpUsers;
        public string VisitorsGrpUsers
        {
            get { return visitorsGrpUsers; }
            set { visitorsGrpUsers = value; NotifyOfPropertyChange(() => VisitorsGrpUsers); }
        }
        /// <summary>
        /// Displays the users selected in Members group.
        /// </summary>
        private string membersGrpUsers;
        public string MembersGrpUsers
        {
            get { return membersGrpUsers; }
            set { membersGrpUsers = value; NotifyOfPropertyChange(() => MembersGrpUsers); }
        }

        /// <summary>
        /// Displays the users selected in Owners group.
        /// </summary>
        private string ownersGrpUsers;
        public string OwnersGrpUsers
        {
            get { return ownersGrpUsers; }
            set { ownersGrpUsers = value; NotifyOfPropertyChange(() => OwnersGrpUsers); }
        }

        /// <summary>
        /// Displays the existing groups in the site depending on the search criteria.
        /// </summary>
        private BindableCollection<SMGroup> groups;
        /// <summary>
        /// Null until GetExistingGroups has loaded it, which happens only for a single site; after
        /// that it holds the site's groups ordered by name, and GetDefaultGrp indexes into that
        /// order.
        /// </summary>
        public BindableCollection<SMGroup> Groups
        {
            get { return groups; }
            set
            {
                groups = value;
                NotifyOfPropertyChange(() => Groups);
            }
        }

        /// <summary>
        /// The selected (assigned) Visitors group.
        /// </summary>
        private SMGroup selectedVisitorsGrp;
        /// <summary>
        /// Set from Groups by GetExistingGroups; when the existing group is used, SetUpGroups
        /// overwrites Users on this same instance with the visitors picker selection.
        /// </summary>
        public SMGroup SelectedVisitorsGrp
        {
            get { return selectedVisitorsGrp; }
            set
            {
                selectedVisitorsGrp = value;

                NotifyOfPropertyChange(() => SelectedVisitorsGrp);
            }
        }

        /// <summary>
        /// The selected (assigned) Members group.
        /// </summary>
        private SMGroup selectedMembersGrp;
        public SMGroup SelectedMembersGrp
        {
            get { return selectedMembersGrp; }
            set
            {
                selectedMembersGrp = value;

                NotifyOfPropertyChange(() => SelectedMembersGrp);
            }
        }
        /// <summary>
        /// The selected (assigned) Owners group.
        /// </summary>
        private SMGroup selectedOwnersGrp;
        public SMGroup SelectedOwnersGrp
        {
            get { return selectedOwnersGrp; }
            set
            {
                selectedOwnersGrp = value;

                NotifyOfPropertyChange(() => SelectedOwnersGrp);
            }
        }

        /// <summary>
        /// Indicates whether the input values should be validated.
        /// </summary>
        private bool isDirty;
        /// <summary>
        /// Holds the rules for this view model; created in the constructor and run by SelfValidate
        /// only while isDirty is true.
        /// </summary>
        private AbstractValidator<SetUpDefaultGroupsDialogViewModel> BreakPermissionValidator
        {
            get; set;
        }

        /// <summary>
        /// Used for validation
        /// </summary>
        public string Error
        {
            get
            {
                // SelfValidate returns null while isDirty is false, so no error is reported before
                // validation is switched on.
                var results = SelfValidate();
                if (results is not null && results.Errors.Any())
                {
                    // Example: two failures with messages "A" and "B" give "A,B".
                    return string.Join("," ,results.Errors.Select(p => p.ErrorMessage));
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Indexer used for validation
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                var results = SelfValidate();
                if (results is null)
                    return string.Empty;
                // Matches each rule's property name to the bound column without regard to case and
                // returns only the first message for that column.
                var item = results.Errors.FirstOrDefault(x => string.Compare(x.PropertyName, columnName, StringComparison.OrdinalIgnoreCase) == 0);
                return item != null ? item.ErrorMessage : string.Empty;
            }
        }

        /// <summary>
        /// Holds the visitors group people picker data
        /// </summary>
        private PeoplePicker visitorsGrpPicker;
        public PeoplePicker VisitorsGrpPicker
        {
            get { return visitorsGrpPicker; }
            set { visitorsGrpPicker = value; NotifyOfPropertyChange(() => VisitorsGrpPicker); }
        }

        /// <summary>
        /// Holds the members group people picker data
        /// </summary>
        private PeoplePicker membersGrpPicker;
        public PeoplePicker MembersGrpPicker
        {
            get { return membersGrpPicker; }
            set { membersGrpPicker = value; NotifyOfPropertyChange(() => MembersGrpPicker); }
        }
        /// <summary>
        /// Holds the owners group people picker data
        /// </summary>
        private PeoplePicker ownersGrpPicker;
        public PeoplePicker OwnersGrpPicker
        {
            get { return ownersGrpPicker; }
            set { ownersGrpPicker = value; NotifyOfPropertyChange(() => OwnersGrpPicker); }
        }

        /// <summary>
        /// Indicates multiple sites are selected for breaking permissions
        /// </summary>
        private bool hasMultipleSitesSelected { get; set; }

        #endregion Properties

        #region Constructors 
        /// <summary>
        /// Constructor using selected site.
        /// </summary>
        /// <param name="migrationBaseFactory"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="selectedSites"></param>
        /// <param name="connection"></param> 
        public SetUpDefaultGroupsDialogViewModel(IMigrationBaseFactory migrationBaseFactory,
            IEventAggregator eventAggregator,
            List<Resource> selectedSites,
            Connection connection,
            Guid parentId,
            WebPermissionOperations permission,
            List<string> siteColUrls,
            bool isMultipleSitesSelected = false)
            : base(eventAggregator, migrationBaseFactory)
        {
            Connection = connection;
            ParentViewModelId = parentId;
            hasMultipleSitesSelected = isMultipleSitesSelected;
            // selectedSites must contain at least one item, because indexing an empty list throws
            // here; only the first site is used even when several are passed.
            SelectedSite = selectedSites[0];
            // Each role gets its own picker instance, all searching the same site collection URLs,
            // so selections stay separate per role.
            VisitorsGrpPicker = new PeoplePicker(migrationBaseFactory, connection, siteColUrls);
            MembersGrpPicker = new PeoplePicker(migrationBaseFactory, connection, siteColUrls);
            OwnersGrpPicker = new PeoplePicker(migrationBaseFactory, connection, siteColUrls);
            // GetExistingGroups is async void and not awaited: it runs until its first pending
            // await, then the constructor continues, so the lines below run while groups are still
            // loading. With several sites the call is skipped, leaving Groups and the three
            // selections null.
            if (!hasMultipleSitesSelected)
                GetExistingGroups();         
            // Only BreakWithOutPermissions defaults all three roles to new groups; any other
            // operation starts all three on existing groups.
            IsNewOwnersGroup = IsNewVisitorsGroup = IsNewMembersGroup = (permission == WebPermissionOperations.BreakWithOutPermissions);
            BreakPermissionValidator = new BreakPermissionValidator();
            // Turns validation on, so Error and the indexer report rule failures from here on.
            isDirty = true;            
            PopupHeight = 700;           
            FetchResolutionsAndSetPopupMeasuremnets();
        }

        #endregion Constructors 

        #region Core Methods  

        /// <summary>
        /// Get all the groups in the site collection
        /// </summary>
        private async void GetExistingGroups()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("GetExistingGroups: Get Existing Groups Started");
                IsBusy = true;
                InitializeCancellationToken();
                using (var secMgr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    // Each service instance is disposed at the end of its using block; the outer
                    // one stays in use after the inner block for GetCurrentUser.
                    var groups = await secMgr.GetGroups(Connection, SelectedSite.SiteUrl);
                    Groups = new BindableCollection<SMGroup>(groups.OrderBy(grp => grp.Name));
                    using (var secuMgr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                    {
                        var defaultGroups = await secuMgr.GetDefaultGroups(Connection, SelectedSite.SiteUrl);
                        
                        // Uses the site's associated group when one is set, matched by Id against
                        // the loaded list, which yields null if that Id is absent. With no
                        // associated group, it falls back by position to GetDefaultGrp(0), (1) and
                        // (2) for Visitors, Members and Owners.
                        SelectedVisitorsGrp = defaultGroups.AssociatedVisitorGroup != null ? Groups.FirstOrDefault(grp => grp.Id == defaultGroups.AssociatedVisitorGroup.Id) : GetDefaultGrp(0);
                        
                        SelectedMembersGrp = defaultGroups.AssociatedMemberGroup != null ? Groups.FirstOrDefault(grp => grp.Id == defaultGroups.AssociatedMemberGroup.Id) : GetDefaultGrp(1);
                        
                        SelectedOwnersGrp = defaultGroups.AssociatedOwnerGroup != null ? Groups.FirstOrDefault(grp => grp.Id == defaultGroups.AssociatedOwnerGroup.Id) : GetDefaultGrp(2);                        
                    }
                    // Proposes "<site> Members" only if no group has that name, compared ignoring
                    // case. Example: site "Sales" with an existing group "sales members" leaves
                    // MembersNewGroupName empty, while site "HR" without such a group gets "HR
                    // Members".
                    MembersNewGroupName = Groups.Any(grp => grp.Name.ToLower().Equals($"{SelectedSite.Name} Members", StringComparison.InvariantCultureIgnoreCase)) ? string.Empty : $"{SelectedSite.Name} Members";
                    OwnersNewGroupName = Groups.Any(grp => grp.Name.ToLower().Equals($"{SelectedSite.Name} Owners", StringComparison.InvariantCultureIgnoreCase)) ? string.Empty : $"{SelectedSite.Name} Owners";
                    VisitorsNewGroupName = Groups.Any(grp => grp.Name.ToLower().Equals($"{SelectedSite.Name} Visitors", StringComparison.InvariantCultureIgnoreCase)) ? string.Empty : $"{SelectedSite.Name} Visitors";
                    // The signed-in user becomes the only preselected entry in both the Members
                    // and Owners pickers; the Visitors picker selection is left as it is.
                    var currentUser = await secMgr.GetCurrentUser(Connection, SelectedSite.SiteUrl);
                    // SearchText holds a space while SelectedItems is replaced and is cleared
                    // right after, so both pickers end with no search text but with the new
                    // selection.
                    OwnersGrpPicker.SearchText = MembersGrpPicker.SearchText = " ";
                    MembersGrpPicker.SelectedItems = new()
                    {
                        currentUser
                    };
                    OwnersGrpPicker.SelectedItems = new()
                    {
                        currentUser
                    };
                    OwnersGrpPicker.SearchText = MembersGrpPicker.SearchText = string.Empty;
                    // Runs the validator once the values above are in place; its result is
                    // discarded here, and later checks go through Error and the indexer.
                    SelfValidate();
                }
            }
            catch (OperationCanceledException ex)
            {
                // A cancellation notifies but keeps the dialog open, whereas any other failure
                // reports the error and closes the dialog.
                OperationCancelled();
                NotifyOperationCancelledMsg(SelectedSite?.Name);
                ShowNotification();
                MigrationConfig.Logger.LogException(ex);
            }
            catch (Exception ex)
            {
                NotifyError(ex);
                ShowNotification();
                Close();
            }
            finally
            {
                // Runs on every path, so the busy state is cleared however loading ends.
                IsBusy = false;
                MigrationConfig.Logger.LogInfoMessage("GetExistingGroups: Get Existing Groups Completed");
            }
        }

        /// <summary>
        /// Gets the group at the given index of the site's groups, if any.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private SMGroup GetDefaultGrp(int index)
        {
            // Example: with groups sorted as [Alpha, Beta], index 0 gives Alpha, 1 gives Beta, and
            // 2 gives null because a Count of 2 is not greater than 2. Groups must already be
            // loaded, since this reads Groups without a null check.
            if (Groups.Count > index)
                return Groups[index];
            return null;
        }

        /// <summary>
        /// Setup the default groups (Visitors, Members, Owners).
        /// </summary> 
        public async void SetUpGroups()
        {
            // Turns validation on before checking, so SelfValidate inside ValidateGroups returns a
            // result rather than null.
            isDirty = true;
            if (ValidateGroups())
            {
                try
                {
                    MigrationConfig.Logger.LogInfoMessage("SetUpGroups: SetUp Groups Started");
                    IsBusy = true;
                    InitializeCancellationToken();
                    bool isSuccess;
                    using (var securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                    {
                        SKAssociatedGroups skAssociateedGrp = new();
                        // A new group is built locally by GetAssociatedGroup from the typed name;
                        // an existing group is the SMGroup object held in Groups.
                        skAssociateedGrp.AssociatedVisitorGroup = IsNewVisitorsGroup ? GetAssociatedGroup(DefaultGroup.Visitors, VisitorsNewGroupName) : SelectedVisitorsGrp;
                        skAssociateedGrp.AssociatedMemberGroup = IsNewMembersGroup? GetAssociatedGroup(DefaultGroup.Members, MembersNewGroupName) : SelectedMembersGrp;
                        skAssociateedGrp.AssociatedOwnerGroup = IsNewOwnersGroup ? GetAssociatedGroup(DefaultGroup.Owners, OwnersNewGroupName) : SelectedOwnersGrp;
                        // Each Exists flag is the inverse of the matching IsNew flag, so the
                        // request carries, per role, whether the group is reused or new.
                        skAssociateedGrp.IsMemberGroupExists = !IsNewMembersGroup;
                        skAssociateedGrp.IsOwnerGroupExists = !IsNewOwnersGroup;
                        skAssociateedGrp.IsVisitorGroupExists = !IsNewVisitorsGroup;
                        // Users replace any list the group already carried. The Cast to SMUser
                        // throws if a picker holds a principal of another type, and that exception
                        // lands in the general catch below.
                        skAssociateedGrp.AssociatedMemberGroup.Users = MembersGrpPicker.SelectedItems.Cast<SMUser>().ToList();
                        skAssociateedGrp.AssociatedOwnerGroup.Users = OwnersGrpPicker.SelectedItems.Cast<SMUser>().ToList();
                        skAssociateedGrp.AssociatedVisitorGroup.Users = VisitorsGrpPicker.SelectedItems.Cast<SMUser>().ToList();
                        // SelectedSite is passed whole, along with the same Connection used for
                        // every call in this dialog.
                        isSuccess = await securityManager.SetupDefaultGroups(Connection, SelectedSite, skAssociateedGrp);
                    }
                    // Only success publishes GroupPermissionsUpdatedMessage with the parent's id
                    // and closes the dialog; a false result shows an error carrying the security
                    // manager report and leaves the dialog open.
                    if (isSuccess)
                    {
                        NotifySuccess("Default groups changed successfully.", "Setup Default Groups");
                        EventAggregator.PublishOnUIThread(new GroupPermissionsUpdatedMessage { ViewModelId = ParentViewModelId });
                        Close();
                    }
                    else
                        NotifyError(null, " One or more errors occured while setting default groups", "Setup Default Groups", new OpenSMReportsMessage { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                }
                catch (OperationCanceledException ex)
                {
                    OperationCancelled();
                    NotifyOperationCancelledMsg(SelectedSite?.Name);
                    MigrationConfig.Logger.LogException(ex);
                }
                catch (Exception ex)
                {
                    NotifyError(ex, "Unable to set deafult groups", "Setup Default Groups", new OpenSMReportsMessage { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                }
                finally
                {
                    // ShowNotification runs here for every outcome, including cancellation, whose
                    // catch does not call it.
                    IsBusy = false;
                    ShowNotification();
                    MigrationConfig.Logger.LogInfoMessage("SetUpGroups: SetUp Groups Completed");
                }
            }
        }

        /// <summary>
        /// Method to validate the groups
        /// </summary>
        /// <returns></returns>
        private bool ValidateGroups()
        {
            // Fails when a role that uses an existing group has none selected. Otherwise passes
            // when every role uses an existing group, or when every role set to "new" has a
            // non-empty name. Only otherwise does the FluentValidation result decide, so its rules
            // never block a submit that meets either shortcut.
            if ((!IsNewVisitorsGroup && SelectedVisitorsGrp == null) ||
                (!IsNewMembersGroup && SelectedMembersGrp == null) ||
                (!IsNewOwnersGroup && SelectedOwnersGrp == null))
            {
                // The exception is only handed to NotifyError; it is not thrown.
                NotifyError(new InvalidOperationException("Select an existing group or create a new group for each role."));
                ShowNotification();
                return false;
            }
            // All three roles reuse existing groups, and the check above has already found each of
            // them non-null.
            if (!IsNewVisitorsGroup && !IsNewOwnersGroup && !IsNewMembersGroup)
                return true;

            if ((!IsNewVisitorsGroup || !string.IsNullOrEmpty(VisitorsNewGroupName)) &&
                (!IsNewOwnersGroup || !string.IsNullOrEmpty(OwnersNewGroupName)) &&
                (!IsNewMembersGroup || !string.IsNullOrEmpty(MembersNewGroupName)))
                return true;
            // No notification is raised on this path, unlike the null-selection case above.
            return SelfValidate().IsValid;
        }

        /// <summary>
        /// Creates an SMGroup object based on type of group given.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private SMGroup GetAssociatedGroup(DefaultGroup group, string name)
        {
            // Any DefaultGroup value other than these three leaves the permission word empty in
            // the description.
            string permission = string.Empty;
            switch (group)
            {
                case DefaultGroup.Visitors:
                    permission = "read";
                    break;
                case DefaultGroup.Members:
                    permission = "contribute";
                    break;
                case DefaultGroup.Owners:
                    permission = "full control";
                    break;
            }
            // Example: Members with the name "Sales Members" on site "Sales" gives "Use this group
            // to grant people contribute permissions to the SharePoint site:" followed by a link
            // to the site's absolute path, with "Sales" as the link text.
            return new SMGroup
            {
                Name = name,
                Description = $"Use this group to grant people {permission} permissions to the SharePoint site: <a href=\"{SKHelper.GetAbsoultePathFromUrl(SelectedSite.SiteUrl)}\">{SelectedSite.Name}</a>",
                PrincipalType = PrincipalType.SecurityGroup
            };
        }

        /// <summary>
        /// This method will check if the model properties are valid as per predefined validators set before.
        /// </summary>
        /// <returns>Returns validation result indicating whether the model is valid or not.</returns>
        private ValidationResult SelfValidate()
        {
            // Returns null while isDirty is false, so Error and the indexer check for null;
            // ValidateGroups reads IsValid directly and runs only after SetUpGroups has set
            // isDirty.
            return isDirty ? BreakPermissionValidator.Validate(this) : null;
        }
        #endregion Core Methods  

        #region UI Methods  


        /// <summary>
        /// Removes the last selected principal from the picker for the given role, one entry per
        /// call; with an empty selection, LastOrDefault gives null and nothing is removed.
        /// </summary>
        public void EditorKeyUp(DefaultGroup group)
        {
            switch (group)
            {
                case DefaultGroup.Visitors:
                    DeleteSelectedUser(VisitorsGrpPicker.SelectedItems.LastOrDefault(), group);
                    break;
                case DefaultGroup.Members:
                    DeleteSelectedUser(MembersGrpPicker.SelectedItems.LastOrDefault(), group);
                    break;
                case DefaultGroup.Owners:
                    DeleteSelectedUser(OwnersGrpPicker.SelectedItems.LastOrDefault(), group);
                    break;
            }
        }
        /// <summary>
        /// To remove the selected user from users multi select
        /// </summary>
        /// <param name="principal"></param>
        /// <param name="group"></param>
        public void DeleteSelectedUser(SMPrincipal principal, DefaultGroup group)
        {
            switch (group)
            {
                case DefaultGroup.Visitors:
                    // SelectedItem is cleared first; after the removal, the selection is copied
                    // into a new collection and assigned back, so SelectedItems gets a new
                    // instance rather than only a changed one. Removing a principal that is not in
                    // the list changes nothing but still replaces the instance.
                    VisitorsGrpPicker.SelectedItem = null;
                    VisitorsGrpPicker.SelectedItems.Remove(principal);
                    VisitorsGrpPicker.SelectedItems = new BindableCollection<SMPrincipal>(VisitorsGrpPicker.SelectedItems);
                    break;
                case DefaultGroup.Members:
                    MembersGrpPicker.SelectedItem = null;
                    MembersGrpPicker.SelectedItems.Remove(principal);
                    MembersGrpPicker.SelectedItems = new BindableCollection<SMPrincipal>(MembersGrpPicker.SelectedItems);
                    break;
                case DefaultGroup.Owners:
                    OwnersGrpPicker.SelectedItem = null;
                    OwnersGrpPicker.SelectedItems.Remove(principal);
                    OwnersGrpPicker.SelectedItems = new BindableCollection<SMPrincipal>(OwnersGrpPicker.SelectedItems);
                    break;
            }
        }
        #endregion UI Methods   
    }
}
