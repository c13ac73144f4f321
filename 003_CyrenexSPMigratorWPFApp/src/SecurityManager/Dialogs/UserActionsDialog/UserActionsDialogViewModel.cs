/*
 * Backs a dialog in which the user picks principals through a PeoplePicker and, optionally, ticks
 * rows in a list of given principals before confirming. The second constructor fills that list,
 * all ticked and sorted by name. It also sets the labels, the error texts and the principal types
 * the picker searches, according to where the dialog was opened from and whether it serves a
 * copy/move. The header and row checkbox handlers keep SelectedItemsCount, IsAnyItemSelected and
 * IsSelectedAll in step, using the _isSelectAllChecked flag so one handler's writes do not
 * re-enter the other. AddUser checks these values before calling Proceed, and in delete mode it
 * asks for confirmation first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;


namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UserActionsDialog
{
    /// <summary>
    /// PopupTitle and PopupHeight are set through this but not declared here, so they come from
    /// SecurityManagerDialogBase.
    /// </summary>
    public class UserActionsDialogViewModel : SecurityManagerDialogBase
    {
        #region Properties

        private PeoplePicker peoplePicker;

        /// <summary>
        /// People Picker
        /// </summary>
        public PeoplePicker PeoplePicker
        {
            get { return peoplePicker; }
            set
            {
                peoplePicker = value;
                NotifyOfPropertyChange(() => PeoplePicker);
            }
        }

        private bool canShowGroupNames;

        /// <summary>
        /// Data grid group names
        /// </summary>
        public bool CanShowGroupNames
        {
            get { return canShowGroupNames; }
            set
            {
                canShowGroupNames = value;
                NotifyOfPropertyChange(() => CanShowGroupNames);
            }
        }

        private bool showDeleteBtn;

        /// <summary>
        /// Show delete btn
        /// </summary>
        public bool ShowDeleteBtn
        {
            get { return showDeleteBtn; }
            set
            {
                showDeleteBtn = value;
                NotifyOfPropertyChange(() => ShowDeleteBtn);
            }
        }

        private string assignmentsLabel;

        /// <summary>
        /// Assingments label
        /// </summary>
        public string AssignmentsLabel
        {
            get { return assignmentsLabel; }
            set
            {
                assignmentsLabel = value;
                NotifyOfPropertyChange(() => AssignmentsLabel);
            }
        }

        private string pickerLabel;

        /// <summary>
        /// People picker label
        /// </summary>
        public string PickerLabel
        {
            get { return pickerLabel; }
            set
            {
                pickerLabel = value;
                NotifyOfPropertyChange(() => PickerLabel);
            }
        }

        private string buttonTxt;

        /// <summary>
        /// Popup button Text
        /// </summary>
        public string ButtonTxt
        {
            get { return buttonTxt; }
            set
            {
                buttonTxt = value;
                NotifyOfPropertyChange(() => ButtonTxt);
            }
        }

        private bool showError;

        /// <summary>
        /// Can show error message
        /// </summary>
        public bool ShowError
        {
            get { return showError; }
            set
            {
                showError = value;
                NotifyOfPropertyChange(() => ShowError);
            }
        }

        private string errorMsg;
        /// <summary>
        /// Popup error message
        /// </summary>
        public string ErrorMsg
        {
            get { return errorMsg; }
            set
            {
                errorMsg = value;
                NotifyOfPropertyChange(() => ErrorMsg);
            }
        }
        private bool isAllUsersChecked;

        /// <summary>
        /// AddUser treats true as enough on the picker side, letting the dialog proceed with
        /// nothing picked.
        /// </summary>
        public bool IsAllUsersChecked
        {
            get { return isAllUsersChecked; }
            set
            {
                isAllUsersChecked = value;
                // Changing the all-users option hides any error AddUser showed earlier.
                ShowError = false;
                NotifyOfPropertyChange(() => IsAllUsersChecked);
            }
        }

        private AddUsersOpenedFrom addUsersOpenedFrom;

        /// <summary>
        /// Add users opened from tab info
        /// </summary>
        public AddUsersOpenedFrom AddUsersOpenedFrom
        {
            get { return addUsersOpenedFrom; }
            set
            {
                addUsersOpenedFrom = value;
                NotifyOfPropertyChange(() => AddUsersOpenedFrom);
            }
        }

        private bool canShowWarning;

        /// <summary>
        /// Flag to show warning msg
        /// </summary>
        public bool CanShowWarning
        {
            get { return canShowWarning; }
            set
            {
                canShowWarning = value;
                NotifyOfPropertyChange(() => CanShowWarning);
            }
        }
        
        private bool canShowRadioButtons;

        /// <summary>
        /// Can show radio buttons
        /// </summary>
        public bool CanShowRadioButtons
        {
            get { return canShowRadioButtons; }
            set
            {
                canShowRadioButtons = value;
                NotifyOfPropertyChange(() => CanShowRadioButtons);
            }
        }

        private bool canHideHeader;

        /// <summary>
        /// flag to show or hide header
        /// </summary>
        public bool CanHideHeader
        {
            get { return canHideHeader; }
            set
            {
                canHideHeader = value;
                NotifyOfPropertyChange(() => CanHideHeader);
            }
        }
        
        private string userManagementRemoveAssignmentLabel;

        /// <summary>
        /// Assignment label removal label
        /// </summary>
        public string UserManagementRemoveAssignmentLabel
        {
            get { return userManagementRemoveAssignmentLabel; }
            set
            {
                userManagementRemoveAssignmentLabel = value;
                NotifyOfPropertyChange(() => UserManagementRemoveAssignmentLabel);
            }
        }

        /// <summary>
        /// IsSelectedAll is declared with new, so it hides a base-class member of the same name;
        /// code holding a SecurityManagerDialogBase reference reaches the base member instead.
        /// </summary>
        private bool isSelectedAll;
        /// <summary>
        /// Is Select All Checked
        /// </summary>
        public new bool IsSelectedAll
        {
            get => isSelectedAll;
            set
            {
                isSelectedAll = value;
                // Runs before the notification and pushes the header state to every row. When
                // RefreshSelections assigns this property, _isSelectAllChecked is already true, so
                // SelectAllChecked returns at once and only the header checkbox changes.
                SelectAllChecked(value);
                NotifyOfPropertyChange(() => IsSelectedAll);
            }
        }

        /// <summary>
        /// True while SelectAllChecked, ItemChecked or RefreshSelections is updating selection
        /// state; both handlers do nothing while it is set, which keeps the IsSelectedAll setter
        /// from cascading back into the rows.
        /// </summary>
        private bool _isSelectAllChecked;

        private BindableCollection<UserActionItem> userActionItems;
        /// <summary>
        /// User Action Items
        /// </summary>
        public BindableCollection<UserActionItem> UserActionItems
        {
            get { return userActionItems; }
            set
            {
                userActionItems = value;
                NotifyOfPropertyChange(() => UserActionItems);
            }
        }

        /// <summary>
        /// This property and the three after it are also declared with new, hiding base-class
        /// members of the same names.
        /// </summary>
        private bool isAnyItemSelected;

        /// <summary>
        /// Checks any item selected or not
        /// </summary>
        public new bool IsAnyItemSelected
        {
            get { return isAnyItemSelected; }
            set
            {
                isAnyItemSelected = value;
                NotifyOfPropertyChange(() => IsAnyItemSelected);
            }
        }

        private int selectedItemsCount;

        /// <summary>
        /// Selected items count
        /// </summary>
        public new int SelectedItemsCount
        {
            get { return selectedItemsCount; }
            set
            {
                selectedItemsCount = value;
                NotifyOfPropertyChange(() => SelectedItemsCount);
            }
        }

        /// <summary>
        /// Counts all rows, not only the ticked ones; AddUser reads 0 as there being no list to
        /// choose from.
        /// </summary>
        private int userActionItemsCount;

        public new int UserActionItemsCount
        {
            get { return userActionItemsCount; }
            set
            {
                userActionItemsCount = value;
                NotifyOfPropertyChange(() => UserActionItemsCount);
            }
        }

        private string selectedItemsErrorMsg;
        /// <summary>
        /// Show error msg related to items selections
        /// </summary>
        public new string SelectedItemsErrorMsg
        {
            get { return selectedItemsErrorMsg; }
            set
            {
                selectedItemsErrorMsg = value;
                NotifyOfPropertyChange(() => SelectedItemsErrorMsg);
            }
        }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// For External user
        /// </summary>
        /// <param name="migrationBaseFactory"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="popupTitle"></param>
        /// <param name="siteColUrls"></param>
        public UserActionsDialogViewModel(IMigrationBaseFactory migrationBaseFactory,
            IEventAggregator eventAggregator, string popupTitle, List<string> siteColUrls, SPMigrator.Helper.Common.Connection connection)
            : base(eventAggregator, migrationBaseFactory)
        {
            // With popupTitle "Sales" the title becomes "Add Users(s) to Sales". This constructor
            // never assigns UserActionItems or IsSelectedAll, so UserActionItems stays null and
            // UserActionItemsCount stays 0; AddUser relies on both to let a picker selection
            // through on its own.
            this.PopupTitle = string.Format("Add Users(s) to {0}", popupTitle);
            this.PeoplePicker = new PeoplePicker(migrationBaseFactory, connection, siteColUrls, true,
                PrincipalType.User | PrincipalType.SecurityGroup, false);
            this.ButtonTxt = "ADD";
            this.PickerLabel = "User(s)";
            this.CanShowWarning = true;
            this.PopupHeight = 660;
            FetchResolutionsAndSetPopupMeasuremnets();
        }

        /// <summary>
        /// Constructor with users and groups results and selected items count
        /// </summary>
        /// <param name="migrationBaseFactory"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="connection"></param>
        public UserActionsDialogViewModel(IMigrationBaseFactory migrationBaseFactory,
           IEventAggregator eventAggregator,
           string popupTitle,
           List<SMPrincipal> sMPrincipals,
           SPMigrator.Helper.Common.Connection connection,
           List<string> siteColUrls,
           bool canDeleteUsers = false,
           AddUsersOpenedFrom openedFrom = AddUsersOpenedFrom.CheckPermissions,
           string pickerLabel = null,
           string buttonTxt = null,
           string assignmentLabel = null,
           bool isCopyMove = false)
            : base(eventAggregator, migrationBaseFactory)
        {
            this.PopupTitle = popupTitle;
            this.ShowDeleteBtn = canDeleteUsers;
            this.AddUsersOpenedFrom = openedFrom;
            this.PickerLabel = pickerLabel ?? "User(s)";
            this.ButtonTxt = buttonTxt ?? "ADD";

            // This value is kept only when openedFrom matches none of the switch cases below,
            // since each listed case assigns its own type.
            PrincipalType principalType = PrincipalType.User | PrincipalType.SPGroup | PrincipalType.SecurityGroup | PrincipalType.DistributionList;

            switch (this.AddUsersOpenedFrom)
            {
                case AddUsersOpenedFrom.UserManagement:
                    principalType = PrincipalType.SPGroup;
                    // In copy/move mode the header is hidden, the delete button is forced off even
                    // if canDeleteUsers was true, and the warning flag keeps AddUser from showing
                    // ShowError.
                    if (isCopyMove)
                    {
                        this.CanHideHeader = true;
                        this.AssignmentsLabel = assignmentLabel ?? "Selected User(s)";
                        this.SelectedItemsErrorMsg = "Please select at least one User";
                        this.CanShowWarning = true;
                        this.ShowDeleteBtn = false;
                    }
                    else
                    {
                        // The radio buttons start on all users, so AddUser can proceed without any
                        // picker selection until the user changes that option.
                        this.CanShowRadioButtons = true;
                        this.IsAllUsersChecked = true;
                        this.AssignmentsLabel = "Selected User(s)";
                        this.SelectedItemsErrorMsg = "Please select at least one User";
                        this.UserManagementRemoveAssignmentLabel = "Remove Selected User(s) from the following Group(s)";
                    }
                    break;
                case AddUsersOpenedFrom.CheckPermissions:
                case AddUsersOpenedFrom.ExternalUserPermissions:
                case AddUsersOpenedFrom.UserMemberhips:
                    this.AssignmentsLabel = assignmentLabel ?? "Selected User(s)";
                    this.SelectedItemsErrorMsg = "Please select at least one User";
                    // ButtonTxt is never null here because of the fallback above; with the default
                    // "ADD" the text reads "Please select at least one group to add the user(s)".
                    this.ErrorMsg = string.Format("Please select at least one group to {0} the user(s)", this.ButtonTxt.ToLower());
                    principalType = PrincipalType.SPGroup;
                    break;
                case AddUsersOpenedFrom.ManageGroups:
                    if (isCopyMove)
                    {
                        this.AssignmentsLabel = assignmentLabel ?? "Selected User(s)";
                        this.SelectedItemsErrorMsg = "Please select at least one Group";
                        this.ErrorMsg = string.Format("Please select at least one group to {0} the user(s)", this.ButtonTxt.ToLower());
                        principalType = PrincipalType.SPGroup;
                    }
                    else
                    {
                        this.CanShowWarning = true;
                        this.SelectedItemsErrorMsg = "Please select at least one Group";
                        // Outside copy/move, the picker searches users instead of groups, and the
                        // label follows canDeleteUsers: true gives the "removed from" wording and
                        // false gives the "added to" wording.
                        this.AssignmentsLabel = canDeleteUsers ? "The user(s) will be removed from this groups" : "The user(s) will be added to this groups";
                        principalType = PrincipalType.User;
                    }
                    break;
            }

            // Every row starts ticked and sorted by principal name; a null sMPrincipals list makes
            // Enumerable.Select throw ArgumentNullException.
            this.UserActionItems = new BindableCollection<UserActionItem>(sMPrincipals.Select(s => CreateUserActionItem(s)).OrderBy(s => s.SMPrincipal.Name));
            this.CanShowGroupNames = true;
            PeoplePicker = new PeoplePicker(migrationBaseFactory, connection, siteColUrls, true, principalType, false);
            // The chained assignment sets both counts to the row total; for example, three
            // principals give SelectedItemsCount = UserActionItemsCount = 3.
            this.SelectedItemsCount = this.UserActionItemsCount = this.UserActionItems.Count();
            // This must come after UserActionItems is assigned, because the setter calls
            // SelectAllChecked, which iterates the rows and would fail on null. It also sets
            // IsAnyItemSelected to true whenever there is at least one row.
            this.IsSelectedAll = true;
            this.PopupHeight = 660;
            FetchResolutionsAndSetPopupMeasuremnets();
        }

        /// <summary>
        /// Rows start ticked to match the IsSelectedAll = true and full-count state the constructor
        /// sets right after building them.
        /// </summary>
        private UserActionItem CreateUserActionItem(SMPrincipal sMPrincipal)
        {
            return new UserActionItem()
            {
                SMPrincipal = sMPrincipal,
                IsSelected = true
            };
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Delete selected user
        /// </summary>
        /// <param name="principal"></param>
        public void DeleteSelectedUser(SMPrincipal principal)
        {
            // The selected item is cleared first, then the principal is removed; if it is not in
            // the list, Remove does nothing. The list is then reassigned as a new collection, so
            // the SelectedItems property itself is set again rather than only changed in place.
            PeoplePicker.SelectedItem = null;
            PeoplePicker.SelectedItems.Remove(principal);
            PeoplePicker.SelectedItems = new BindableCollection<SMPrincipal>(PeoplePicker.SelectedItems);
        }

        /// <summary>
        /// Only binding for keyup event
        /// </summary>
        public void EditorKeyUp()
        {
            // Any key release with an empty search box drops the last picked principal; the Count
            // check means LastOrDefault here does not fall back to null for an empty list.
            if (PeoplePicker.SelectedItems.Count > 0 && string.IsNullOrEmpty(PeoplePicker.SearchText))
            {
                DeleteSelectedUser(PeoplePicker.SelectedItems.LastOrDefault());
            }
        }
        /// <summary>
        /// Binding
        /// </summary>
        public async void AddUser()
        {
            // Nothing happens unless a row is ticked or there is no row list at all, which is the
            // first constructor's case.
            if (IsAnyItemSelected || UserActionItems == null)
            {
                // The check reads as (picker has selections or all users chosen) and ((list exists
                // and has a ticked row) or the row count is 0). In the first constructor the list
                // is null and the count is 0, so one picked principal is enough.
                if ((PeoplePicker?.SelectedItems.Count > 0 || IsAllUsersChecked) && (UserActionItems != null && UserActionItems.Any(s => s.IsSelected) || UserActionItemsCount == 0))
                {
                    if (ShowDeleteBtn)
                    {
                        // In delete mode, Proceed runs only if the confirmation returns Ok; any
                        // other result leaves the dialog open with nothing changed.
                        var result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, "Are you sure you want to remove?", 80), this);
                        if (result == MetroDialogResult.Ok)
                            Proceed();
                    }
                    else
                        Proceed();
                }
                else
                {
                    // The error shows only when all-users is off and the warning flag is off; that
                    // flag is off in the CheckPermissions, ExternalUserPermissions and
                    // UserMemberhips setups and on in the first constructor.
                    if (!isAllUsersChecked && !CanShowWarning)
                    {
                        ShowError = true;
                    }
                }
            }
        }

        /// <summary>
        /// Delete User Action Items
        /// </summary>
        /// <param name="sMPrincipal"></param>
        public void DeleteSMPrincipal(SMPrincipal sMPrincipal)
        {
            // The last remaining row cannot be removed. Rows are matched by SMPrincipal.Id, and if
            // none matches, FirstOrDefault yields null and Remove(null) removes nothing.
            if (UserActionItems.Count > 1)
            {
                UserActionItems.Remove(UserActionItems.FirstOrDefault(s => s.SMPrincipal.Id == sMPrincipal.Id));
            }
        }
        /// <summary>
        /// Select all items
        /// </summary>
        public void SelectAllChecked(bool canSelectAll)
        {
            // This is skipped while another selection update is running, which is how the
            // IsSelectedAll assignment in RefreshSelections avoids changing every row.
            if (!_isSelectAllChecked)
            {
                _isSelectAllChecked = true;
                foreach (var item in UserActionItems)
                    item.IsSelected = canSelectAll;

                // With three rows, ticking the header gives SelectedItemsCount 3 and
                // IsAnyItemSelected true; unticking it gives 0 and false.
                SelectedItemsCount = canSelectAll ? UserActionItems.Count : 0;
                IsAnyItemSelected = SelectedItemsCount > 0;
                _isSelectAllChecked = false;
            }
        }

        /// <summary>
        /// On Item Checked
        /// </summary>
        /// <param name="userActionItem"></param>
        /// <param name="canSelect"></param>
        public void ItemChecked(UserActionItem userActionItem, bool canSelect)
        {
            // Worked case: with three ticked rows, unticking one marks it unselected.
            // RefreshSelections then sets IsSelectedAll to false, which changes only the header
            // because the flag is set, and recounts SelectedItemsCount to 2. IsAnyItemSelected
            // ends true.
            if (!_isSelectAllChecked)
            {
                _isSelectAllChecked = true;
                userActionItem.IsSelected = canSelect;
                RefreshSelections();
                SelectedItemsCount = (canSelect == false ? SelectedItemsCount-- : SelectedItemsCount++);
                IsAnyItemSelected = SelectedItemsCount > 0;
                _isSelectAllChecked = false;
            }
        }

        /// <summary>
        /// Refresh the selections
        /// </summary>
        private void RefreshSelections()
        {
            // Clearing the flag at the end also clears it for ItemChecked, which calls this method
            // while its own update is still running.
            _isSelectAllChecked = true;
            // The header is ticked only when no row is unticked, so an empty list also reports all
            // selected.
            IsSelectedAll = !UserActionItems.Any(p => !p.IsSelected);
            IsAnyItemSelected = false;
            SelectedItemsCount = 0;
            SetSelectedCount();
            _isSelectAllChecked = false;
        }

        /// <summary>
        /// Set Selected Count
        /// </summary>
        private void SetSelectedCount()
        {
            // Both counts are recomputed from the current rows, so they follow additions and
            // removals up to the latest call.
            SelectedItemsCount = UserActionItems.Count(s => s.IsSelected);
            UserActionItemsCount = UserActionItems.Count;
        }
        #endregion Public Methods
    }

}
