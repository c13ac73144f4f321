/*
 * View model for a dialog that picks users through a PeoplePicker, and optionally lists principals
 * being added to or removed from groups. Each constructor sets the popup title and builds the
 * picker; only the third fills SMPrincipals and the labels for the list and the membership mode.
 * The view calls DeleteSelectedUser, EditorKeyUp, AddUser and DeleteSMPrincipal, and AddUser
 * passes control to Proceed from the base class once at least one principal is picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using AutoMapper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.AddUserDialog
{
    public class AddUserDialogViewModel : SecurityManagerDialogBase
    {

        #region Vars

        private PeoplePicker peoplePicker;
        private bool canShowGroupNames;
        private BindableCollection<SMPrincipal> smPrincipals;
        private bool showDeleteBtn;
        private string assignmentsLabel;
        private string pickerLabel;
        private bool isFromUserMembership;
        private string membershipButtonTxt;
        private bool showError;
        private string errorMsg;
        #endregion
        #region Properties

        public PeoplePicker PeoplePicker
        {
            get { return peoplePicker; }
            set { peoplePicker = value; NotifyOfPropertyChange(() => PeoplePicker); }
        }

        public bool CanShowGroupNames
        {
            get { return canShowGroupNames; }
            set { canShowGroupNames = value; NotifyOfPropertyChange(() => CanShowGroupNames); }
        }

        public BindableCollection<SMPrincipal> SMPrincipals
        {
            get { return smPrincipals; }
            set { smPrincipals = value; NotifyOfPropertyChange(() => SMPrincipals); }
        }

        public bool ShowDeleteBtn
        {
            get { return showDeleteBtn; }
            set { showDeleteBtn = value; NotifyOfPropertyChange(() => ShowDeleteBtn); }
        }

        public string AssignmentsLabel
        {
            get { return assignmentsLabel; }
            set { assignmentsLabel = value; NotifyOfPropertyChange(() => AssignmentsLabel); }
        }

        public string PickerLabel
        {
            get { return pickerLabel; }
            set { pickerLabel = value; NotifyOfPropertyChange(() => PickerLabel); }
        }

        public bool IsFromUserMembership
        {
            get { return isFromUserMembership; }
            set { isFromUserMembership = value; NotifyOfPropertyChange(() => IsFromUserMembership); }
        }

        public string MembershipButtonTxt
        {
            get { return membershipButtonTxt; }
            set { membershipButtonTxt = value; NotifyOfPropertyChange(() => MembershipButtonTxt); }
        }

        public bool ShowError
        {
            get { return showError; }
            set { showError = value; NotifyOfPropertyChange(() => ShowError); }
        }

        public string ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; NotifyOfPropertyChange(() => ErrorMsg); }
        }
        #endregion
        #region Constructor Methods
        public AddUserDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, SecurityGroup group, List<string> siteColUrls, Connection connection, Guid parentId) : base(eventAggregator, migrationBaseFactory)
        {
            // The title is formatted from the group's member name, so group.PermissionInfo.Member
            // must be non-null.
            PopupTitle = string.Format(Constant.AddUsersPopupTitle, group.PermissionInfo.Member.Name);
            PeoplePicker = new PeoplePicker(migrationBaseFactory, connection, siteColUrls, true, PrincipalType.User, false);
        }

        public AddUserDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, string popupTitle, List<string> siteColUrls, Connection connection, List<Resource> resourceNodes = null) : base(eventAggregator, migrationBaseFactory)
        {
            PopupTitle = string.Format(Constant.AddUsersPopupTitle, popupTitle);
            PeoplePicker = new PeoplePicker(migrationBaseFactory, connection, siteColUrls, true, PrincipalType.User, false);
        }

        /// <summary>
        /// When isFromUserMembership is true, buttonTxt must be non-null, because ToLower is called
        /// on it to build ErrorMsg.
        /// </summary>
        public AddUserDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, string popupTitle, List<SMPrincipal> sMPrincipals, Connection connection,List<string> siteColUrls, bool canDeleteUsers = false, bool isFromUserMembership = false, string pickerLabel = null, string buttonTxt = null) : base(eventAggregator, migrationBaseFactory)
        {
            PopupTitle = popupTitle;
            ShowDeleteBtn = canDeleteUsers;
            IsFromUserMembership = isFromUserMembership;
            if(isFromUserMembership)
            {
                AssignmentsLabel = Constant.Users;
                PickerLabel = pickerLabel;
                MembershipButtonTxt = buttonTxt;
                ErrorMsg = string.Format(Constant.SelectUserErrorMsg, MembershipButtonTxt.ToLower());
            }
            else AssignmentsLabel = canDeleteUsers ? Constant.UsersRemovedFromGroups : Constant.UserdAddedFromGroups;

            SMPrincipals = new BindableCollection<SMPrincipal>(sMPrincipals);
            CanShowGroupNames = true;
            // In membership mode the picker searches all principal types; otherwise it searches
            // users only.
            PeoplePicker = new PeoplePicker(migrationBaseFactory, connection, siteColUrls, true, isFromUserMembership ? PrincipalType.AllPrincipals : PrincipalType.User, false);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Removes one chip from the picker's selection; both EditorKeyUp and the view call it.
        /// </summary>
        public void DeleteSelectedUser(SMPrincipal principal)
        {
            PeoplePicker.SelectedItem = null;
            PeoplePicker.SelectedItems.Remove(principal);
            // The remaining items are copied into a new collection and assigned through the
            // SelectedItems setter, so anything bound to that property receives a new instance,
            // not just a changed list.
            PeoplePicker.SelectedItems = new BindableCollection<SMPrincipal>(PeoplePicker.SelectedItems);
        }

        /// <summary>
        /// Any key-up with null or empty search text removes the last selected principal. For
        /// example, with [A, B] selected and the box empty, releasing a key leaves [A]. Keys other
        /// than Backspace trigger this too.
        /// </summary>
        public void EditorKeyUp()
        {
            if (PeoplePicker.SelectedItems.Count > 0 && string.IsNullOrEmpty(PeoplePicker.SearchText))
                DeleteSelectedUser(PeoplePicker.SelectedItems.LastOrDefault());
        }

        public void AddUser()
        {
            // If PeoplePicker is null, the null-conditional makes the comparison false and the
            // check falls through to the else branches.
            if (PeoplePicker?.SelectedItems.Count > 0)
                Proceed();
            else if (IsFromUserMembership)
                ShowError = true;
        }

        /// <summary>
        /// Keeps at least one entry: with a single item left, the removal is skipped. Passing an
        /// item that is not in the list also changes nothing.
        /// </summary>
        public void DeleteSMPrincipal(SMPrincipal assignment)
        {
            if (SMPrincipals.Count > 1)
            {
                SMPrincipals.Remove(assignment);
            }
        }

        #endregion
    }
}
