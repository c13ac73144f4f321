/*
 * Supplies the Security Manager's fixed text and view setup from one shared class: user-facing
 * messages, tooltips and titles, column header names, built-in view ids and their version numbers.
 * Most entries are const strings, some with composite-format placeholders such as {0} that callers
 * fill in. A smaller set are static fields holding one value or one list instance for the whole
 * process. For each data model (share links, audit reports, access requests, groups, users,
 * permissions and clones) a family of factory methods builds the visible columns, the hidden
 * columns, the filter fields with their control type, and the group-by entries that pair a header
 * with a dotted member path. Those factories reuse the header constants declared mid-file, so
 * changing one header's text changes every list that names it.
 */
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// Every member is either const or static, so the type carries no per-instance state. Const
    /// values are copied into calling code at compile time, so a change reaches other assemblies
    /// only when they are rebuilt. Static fields are read at run time and are initialized once per
    /// app domain, in the order they appear in this file, which matters for
    /// BuiltInViewNameAndVersions further down.
    /// </summary>
    public class Constant
    {
        #region "Application Constants"
        /// <summary>
        /// Information, Success, Warning and Error are plain strings rather than enum members, so
        /// anything matching against them depends on exact text and casing; for example "error" is
        /// not equal to Error under an ordinal comparison.
        /// </summary>
        public const string Information = "Information";
        public const string Success = "Success";
        public const string Warning = "Warning";
        public const string Error = "Error";
        /// <summary>
        /// The pattern is anchored with ^ and $, so the whole input must match, not just a
        /// substring. It reads as a local part of word characters, hyphens and dots, then @, then
        /// either a bracketed run of three dotted 1–3 digit octets or one or more word/hyphen
        /// labels each ending in a dot, then a final part of 2 to 8 letters or 1 to 3 digits, then
        /// an optional closing bracket. A one-letter final part fails because it needs at least two
        /// letters, and a nine-letter one fails the upper bound of eight.
        /// </summary>
        public const string EmailRegex = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,8}|[0-9]{1,3})(\]?)$";
        public const string RemoveUsersFromSPGroup = "Are you sure you want to remove selected users from the SharePoint group?";
        public const string InheritedPermSuccessMsg = "Permissions inherited from the parent successfully";
        public const string UniquePermSuccessMsg = "Unique permissions created successfully";
        /// <summary>
        /// The {0} placeholder is filled by composite formatting such as string.Format; passing the
        /// site constant "site" gives "Hold on. This site includes things that have been shared
        /// with specific people...". The text has no other placeholders, so any extra arguments are
        /// ignored.
        /// </summary>
        public const string InheritedPermConfirmationMsg = "Hold on. This {0} includes things that have been shared with specific people. Those people will lose access. Are you sure to continue?";
        /// <summary>
        /// {0} appears twice, and composite formatting puts the same argument at both places:
        /// formatting with "site" yields "...create unique permissions for this site. Changes made
        /// to the parent web site permissions will no longer affect this site?".
        /// </summary>
        public const string UniquePermConfirmationMsg = "You are about to create unique permissions for this {0}. Changes made to the parent web site permissions will no longer affect this {0}?";
        /// <summary>
        /// {0} names the scope after the word "entire"; formatting with the Sites constant gives
        /// "...on entire sites, Are you sure you want to continue?".
        /// </summary>
        public const string RemovePermissionConfirmationMsg = "You are about to remove all permissions for the selected users and groups on entire {0}, Are you sure you want to continue?";
        public const string RemoveSitesMsg = "Are you sure you want to delete the selected webs?";
        public const string RemoveListsMsg = "Are you sure you want to send the selected lists to the site recycle bin?";
        public const string AtleastOneSiteMsg = "Please select at least one site";
        public const string SelectSiteCollMsg = "Please select a Site collection";
        public const string NoItemsFound = "No items found";
        /// <summary>
        /// This message and the next are fixed text with no placeholders, so they are shown as
        /// written; the two differ only in naming multiple sites versus a selected subsite.
        /// </summary>
        public const string AuditFeatureForListsMsg = "In SharePoint 2010 audit feature does not support multiple sites. Please select entire Site collection or lists";
        public const string AuditFeatureForSitesMsg = "In SharePoint 2010 audit feature does not support seleted subsite. Please select entire Site Collection or lists";
        public const string WebDeleteMsg = "Connected web cannot be deleted. Please unselect the conntected web and try again.";
        /// <summary>
        /// {0} is a plural noun phrase; with ListOrLibrary it reads "Enabling this option will
        /// include all the list(s)/library(s) that are having inheriting permissions also. This may
        /// take a while."
        /// </summary>
        public const string InheritPermissionsMsg = "Enabling this option will include all the {0} that are having inheriting permissions also. This may take a while.";
        /// <summary>
        /// The member is named WithDraw but the value is "Withdraw"; code that compares text sees
        /// only the value, so matching depends on that exact casing.
        /// </summary>
        public const string WithDraw = "Withdraw";
        public const string Resend = "Resend";
        public const string Approve = "Approve";
        public const string Decline = "Decline";
        public const string AtleastOneListMsg = "Please select at least one list";
        public const string WebAppDeletionNotSupportMsg = "Cyrenex Security Manager won't support deletion of Web Applications";
        public const string NoListsFound = "No lists/libraries found";
        public const string NoUniquePermListsFound = "Lists with unique permissions are not found";
        public const string NoInheritPermListsFound = "Lists with inheriting permissions are not found";
        public const string AtleastOnePermCategory = "Select at least one permission category to display lists and libraries of its type";
        /// <summary>
        /// SelectPermLevel is a prompt sentence, while SelectAPermLevel on the next line is a
        /// shorter label; the two values differ, so they are not interchangeable where exact text
        /// is compared.
        /// </summary>
        public const string SelectPermLevel = "Please select a permission level for User(s).";
        public const string SelectAPermLevel = "Select a Permission Level";
        public const string UniquePerissionsInheritedSuccessMsg = "Successfully inherited selected permissions";
        public const string UniquePerissionsInheritedErrorMsg = "While inheriting selected permissions error occured";
        public const string Open = "Open";
        public const string AddMembers = "Add Members";
        public const string UniquePermissionsReport = "Unique Pemissions Report";
        public const string SiteSharingReport = "Site Sharing Report";
        public const string ShareLinksReport = "Share Links Report";
        public const string ViewPermissionsMsg = "View Permissions";
        public const string ShareLinkDeleteConfirmationMsg = "Are you sure you want to remove selected Sharing link(s)?";
        public const string ShareLinkDeleteErrorMsg = "While removing selected share links error occured";
        public const string ShareLinkDeleteSuccessMsg = "Successfully Removed selected share links";
        public const string EnterPassword = "Please Enter a Password";
        public const string DefaultPassword = "XXXXXXXXXX";
        /// <summary>
        /// The text ends with the word "selected" and has no placeholder, so any object name that
        /// should follow must be appended by concatenation rather than supplied through formatting.
        /// </summary>
        public const string AllPermissionsRadioInfoMsg = "All directly assigned permissions will be removed for the specified users/groups on the selected";
        public const string InheritConfirmationMsg = "You are about to inherit permissions for the selected SharePoint objects from their parent. Any custom permissions that exist on them and its contents will be lost, Are you sure you want to continue?";
        public const string RemovePermissionAllSelectedMsg = "You are about to remove all permissions for the specified users and groups on selected SharePoint objects and its contents, Are you sure you want to continue?";
        public const string RemovePermissionSomeSelectedMsg = "You are about to remove the selected permissions for the specified users and groups on selected SharePoint objects, Are you sure you want to continue?";
        /// <summary>
        /// Unlike the similar RemovePermissionAllSelectedMsg above, this one takes a {0} for the
        /// object kind; for example formatting with SitesOrListLibrary gives "...on selected sites
        /// and list(s)/library(s) and its contents, Are you sure you want to continue?".
        /// </summary>
        public const string QARemovePemissionAllSelectMsg = "You are about to remove all permissions for the specified users and groups on selected {0} and its contents,  Are you sure you want to continue?";
        public const string QARemovePemrrionsSomeSelectedMsg = "You are about to remove the selected permissions for the specified users and groups on selected SharePoint objects, Are you sure you want to continue?";
        public const string RemoveUsersConfirmationMsg = "Are you sure you want to remove selected users from SharePoint group(s)?";
        /// <summary>
        /// Two placeholders: {0} names who is affected and {1} what is affected. With UsersOrGroups
        /// and SharePointObjects it reads "You are about to remove all permissions for the
        /// specified users/groups on selected SharePoint objects and its contents, Are you sure you
        /// want to continue?".
        /// </summary>
        public const string RemovePermsSPObjandContentsMsg = "You are about to remove all permissions for the specified {0} on selected {1} and its contents, Are you sure you want to continue?";
        /// <summary>
        /// Same two-placeholder order as the line above but without "and its contents"; with
        /// UsersOrGroups and Sites it reads "...for the specified users/groups on selected sites,
        /// Are you sure you want to continue?".
        /// </summary>
        public const string RemovePermsSelectedSPObjMsg = "You are about to remove permissions for the specified {0} on selected {1}, Are you sure you want to continue?";
        public const string AccessRequest = "Access Request";
        public const string AccessRequests = "Access Requests";
        /// <summary>
        /// {0} sits in the middle of the sentence; the text ends with "following exception
        /// occurred.", so any exception detail has to be appended after formatting.
        /// </summary>
        public const string AccessReqFetchingErrorMsg = "While getting access request {0} convervation history following exception occurred.";
        public const string ConversationSuccess = "Conservation sent successfully";
        public const string AccessReqUpdateFailMsg = "Unable to update access request {0} messages";
        public const string NotApplicable = "NA (Not Applicable)";
        public const string ApproveAccessReq = "Approve Access Requests";
        public const string DeclineAccessReq = "Decline Access Requests";
        public const string ResendAccessReq = "Resend Access Requests";
        public const string WithdrawAccessReq = "Withdraw Access Requests";
        public const string AccessReqSetting = "Access Request Settings";
        public const string Create = "CREATE";
        /// <summary>
        /// AddPermLevel and EditPermLevel both begin with a space, and that space is part of the
        /// value, so an equality check against the text without it does not match and trimming
        /// changes the string.
        /// </summary>
        public const string AddPermLevel = " Add Permissions Level";
        public const string EditPermLevel = " Edit Permission Level";
        public const string UpdatePermLevel = "Update Permission Level";
        public const string Update = "UPDATE";
        public const string SelectPermissionMsg = "No permissions are selected. Please select at least one permission.";
        public const string PermissionAlreadySelectedMsg = "There is already a permission level with this name, please use another one.";
        public const string PermissionAddedSuccess = "Permission Level added successfully.";
        public const string PermissionUpdateSuccess = "Permission Level updated successfully.";
        public const string PermissionCreationFailed = "Unable to create Permission Level.";
        public const string PermissionUpdationFailed = "Unable to update Permission Level.";
        public const string PermissionAddFailed = "Unable to add Permission Level.";
        public const string PermissionLevelsReport = "Permission Levels Report";
        public const string Users = "User(s)";
        /// <summary>
        /// {0} is the target of the add; formatting with the Owners constant gives "Add Users(s) to
        /// Owners".
        /// </summary>
        public const string AddUsersPopupTitle = "Add Users(s) to {0}";
        public const string UsersRemovedFromGroups = "The user(s) will be removed from this groups";
        public const string UserdAddedFromGroups = "The user(s) will be added to this groups";
        /// <summary>
        /// {0} is a verb placed before "the user(s)"; the value is inserted as given, so an
        /// upper-case constant such as Add ("ADD") would appear in capitals mid-sentence.
        /// </summary>
        public const string SelectUserErrorMsg = "Please select at least one group to {0} the user(s)";
        public const string UserManagementRemoveAssignmentLabel = "Remove Selected User(s) from the following Group(s)";
        public const string UserManagementAddAssignmentLabel = "Add Selected Users to the following Groups";
        /// <summary>
        /// Add, Create and Update hold upper-case words, unlike the mixed-case labels around them,
        /// so comparisons against them must use the same casing.
        /// </summary>
        public const string Add = "ADD";
        public const string RemoveConfirmationMsg = "Are you sure you want to remove?";
        public const string AuditFeatures = "Audit Features";
        public const string AuditFeatureSuccess = "Audit settings configured successfully";
        public const string AuditFeatureFail = "Unable to configure audit settings";
        public const string AuditReport = "Audit Report";
        public const string AuditReportSuccess = "Audit report generated successfully.";
        public const string AuditReportNotAvailable = "No logs are available within the selected dates";
        public const string AuditReportError = "Unable to generate audit report.";
        /// <summary>
        /// {0} is the name of whatever is being checked; formatting with "Owners" gives "Check
        /// Permissions for Owners".
        /// </summary>
        public const string CheckPemissionsTitle = "Check Permissions for {0}";
        public const string CleanLimitedAccess = "Clean Limited Access";
        public const string CleanLimitedAccessError = "One or more error occurred while cleaning limited access";
        public const string CleanLimitedAccessSuccess = "Unused limited access cleaned successfully.";
        public const string CleanLimitedAccessException = "Unable to clean limited access. Exception details: {SKHelper.GetExceptionMessage(e)}";
        public const string CloneUserPermissions = "Clone User Permissions";
        public const string NoGrpFound = "No groups found";
        public const string NoUserPermsFound = "No user permissions found";
        public const string UserPermissionsText = "User Permissions";
        public const string GroupPermissionsText = "Group Permissions";
        public const string SiteCollectionAdministrator = "Site Collection Administrator";
        public const string PreservePermissions = "Do you want to Preserve the destination permissions";
        /// <summary>
        /// {0} is the operation word; with the Copy constant the result is "Permissions Copy
        /// successful", and with Move it is "Permissions Move successful".
        /// </summary>
        public const string CloneSuccessMsg = "Permissions {0} successful";
        /// <summary>
        /// Four confirmation texts cover copy and move, each with and without clearing the target
        /// first: the two "Clone" variants add that the target's existing permissions are removed
        /// before the source's are applied, and the two "Move" variants add that the source loses
        /// its permissions.
        /// </summary>
        public const string CopyPermConfirmationMsg = "All permissions of the source user/group on the specified SharePoint objects will be copied to the target user/group. Are you sure you want to continue?";
        public const string CopyClonePermConfirmationMsg = "All Existing permissions of the target user/group will be removed on the specified SharePoint objects and Source user/group permissions will be copied to the target user/group. Are you sure you want to continue?";
        public const string MovePermConfirmationMsg = "All permissions of the source user/group on the specified SharePoint objects will be removed and those permissions will be assigned to the target user/group. Are you sure you want to continue?";
        public const string MoveClonePermConfirmationMsg = "All Existing permissions of the target user/group will be removed on the specified SharePoint objects and Source user/group permissions will be assigned to the target user/group. Source user/group permissions will also be removed after moving permissions to target user/group.  Are you sure you want to continue?";
        public const string GroupSettings = "Group Settings";
        public const string CreateGroup = "Create Group";
        public const string UpdateGroup = "Update Group";
        public const string DeleteGroup = "Delete Group";
        public const string InvalidEmailError = "Invalid email Address";
        public const string GroupEmptyError = "Group must not be empty";
        public const string WebAppNotSupportedNotificationMsg = "Operation is not supported on web application. Please select at least one site";
        public const string CreateGroupError = "Unable to Create Group";
        public const string UpdateGroupError = "Unable to Update Group";
        /// <summary>
        /// {0} is the group name; formatting with "Owners" gives "Group Owners created
        /// successfully.".
        /// </summary>
        public const string CreateGroupSuccess = "Group {0} created successfully.";
        public const string Dummy = "dummy";
        public const string CreateGroupListHeader = "Give Group Permissions to this List(s)";
        public const string CreateGroupSiteHeader = "Give Group Permissions to this Site(s)";
        /// <summary>
        /// {0} is the group name placed after "Group Settings for"; the value is inserted as-is,
        /// with no quoting.
        /// </summary>
        public const string GroupSettingsHeader = "Group Settings for {0}";
        public const string Groups = "Group(s)";
        public const string GroupWithName = "Group {0}";
        /// <summary>
        /// {0} leads the sentence, so it can take an already formatted GroupWithName: formatting
        /// GroupWithName with "Owners" gives "Group Owners", and passing that here gives "Group
        /// Owners settings updated successfully.".
        /// </summary>
        public const string GroupUpdateSuccessWithName = "{0} settings updated successfully.";
        public const string GrantPermissions = "Grant Permissions";
        public const string AddPermisssionLevel = "ADD PERMISSION LEVEL";
        public const string GrantPermissionTitle = "Grant Permissions  for {0}";
        /// <summary>
        /// Role and Group hold lower-case words; Group is also the header of a check-permissions
        /// column below, so that column's heading reads "group" in lower case.
        /// </summary>
        public const string Role = "role";
        public const string AddUserPermission = "Add User Permission";
        public const string Group = "group";
        /// <summary>
        /// The verbatim @ prefix changes nothing here because the text has no backslashes or
        /// quotes; it is an ordinary single-line string.
        /// </summary>
        public const string GrantPermissionsSharingFailedError = @"Sharing failed: SharePoint groups cannot contain other SharePoint groups.Remove the SharePoint group from the users text box and try again.";
        public const string UnabletoGrantPerms = "Unable to grant permissions.";
        public const string RemovePermissions = "Remove Permissions";
        /// <summary>
        /// {0} is the kind of object; with ListLibrary it reads "This list/library inherits
        /// permissions from its Parent. Operation not allowed on inheriting items".
        /// </summary>
        public const string InheritingItemsNotAllowedMsg = "This {0} inherits permissions from its Parent. Operation not allowed on inheriting items";
        public const string UsersMembership = "User(s) Membership";
        public const string Copy = "Copy";
        public const string Move = "Move";
        /// <summary>
        /// These noun phrases fit into the {0} and {1} slots of the removal and inheritance
        /// messages above; for example InheritPermissionsMsg with SitesOrListLibrary reads
        /// "...include all the sites and list(s)/library(s) that are having inheriting permissions
        /// also."
        /// </summary>
        public const string ListOrLibrary = "list(s)/library(s)";
        public const string Sites = "sites";
        public const string SitesOrListLibrary = "sites and list(s)/library(s)";
        public const string ListLibraryItems = "list(s)/library(s) and items";
        public const string SitesListLibraryAndItems = "sites, list(s)/library(s) and items";
        /// <summary>
        /// The report title is fixed text, and any file name built from it carries its exact
        /// spelling.
        /// </summary>
        public const string CheckPermissionsExportReportName = "Security Manager Pemissions Report";
        public const string SharePointObjects = "SharePoint objects";
        public const string UsersOrGroups = "users/groups";
        /// <summary>
        /// The member name Alldata differs in casing from its value "AllData"; only the value
        /// matters at run time.
        /// </summary>
        public const string RoleDefinitions = "RoleDefinitions";
        public const string Alldata = "AllData";
        /// <summary>
        /// {0} is the action word at the start; with Copy it gives "Copy User(s) to Group".
        /// </summary>
        public const string UserActionsPopupTitle = "{0} User(s) to Group";
        /// <summary>
        /// Two placeholders: {0} is the action and {1} the source group name, which lands inside
        /// single quotes. With Copy and "Owners": "Copy selected User(s) From the Group 'Owners' to
        /// the following Groups".
        /// </summary>
        public const string AddUserPickerTitleMsg = "{0} selected User(s) From the Group '{1}' to the following Groups";
        /// <summary>
        /// The variant without a source group; with Move it reads "Move selected User(s) to the
        /// following Groups".
        /// </summary>
        public const string AddUserPickerMultipleSelectionMsg = "{0} selected User(s) to the following Groups";
        public const string AddUsers = "Add User(s)";
        public const string AddGroupMembers = "Add Group Members";
        public const string AddUserError = "Unable to add users to the group";
        public const string RemoveUsers = "Remove User(s)";
        public const string DeleteDeadAccounts = "Delete Dead Accounts";
        public const string CleanDeadAccounts = "Clean Dead Accounts";
        public const string DeadAccountsReportName = "Dead Accounts Report";
        public const string DeleteDeadAccountsConfirmation = "Are you sure you want to remove the selected dead accounts from the site collection(s)?";
        public const string DeleteDeadAccountsSuccess = "Selected Dead Acounts are removed successfully.";
        public const string DeleteDeadAccountsError = "While deleting users error occured";
        public const string EditPermissions = "Edit Permissions";
        public const string EditPermissionsTitle = "Edit Permissions for {0}";
        public const string EditShareLinks = "Edit Share Links";
        public const string ViewPermissionsTitle = "Permissions for {0}";
        public const string ExternalUsers = "External Users";
        public const string Administrators = "Administrators";
        public const string ExternalUsersReport = "External Users Report";
        public const string AdministratorsReport = "Administrators Report";
        public const string AddAdminSuccess = "Site Collection Administrator(s) added successfully.";
        public const string AddExternalUserSuccess = "An invitation email sent successfully to the users.";
        public const string AddAdminError = "While adding users as site collection administrators an error occurred.";
        public const string AddExternalUserError = "While adding external user(s) an error occured.";
        public const string OperationCancelledbyUser = "Operation cancelled by user";
        public const string AddAdminException = "Unable to add one or more Administrators";
        public const string AddExternalUserException = "Unable to add one or more External Users";
        /// <summary>
        /// {0} is placed at the end after "site collections", so a caller can pass one
        /// already-joined string of site collection names.
        /// </summary>
        public const string DeleteAdminInfo = "Can't delete all site collection administrators. So, please keep at least one user as site collection administrator for the below site collections {0}";
        public const string DeleteAdminConfirmation = "Are you sure you want to remove the selected users from the site collection administrators?";
        public const string DeleteExternalUserConfirmation = "Are you sure you want to remove the selected external users from the site collection(s)?";
        public const string DeleteAdminErrror = "While removing users from site collection administrators error occured";
        public const string DeleteAdminSuccess = "Successfully Removed users from site collection administrators";
        public const string DeleteAdminExceptionMsg = "While deleting users error occured";
        public const string SuccessfullyDeleted = "Successfully Deleted";
        public const string RemoveUserfromAdmin = "Remove User from Administrators";
        public const string RemoveUser = "Remove User";
        public const string InheritanceCheck = "Inheritance Check";
        public const string NoParentWeb = "There is no Parent Web";
        public const string ManageSharePointGroups = "Manage SharePoint Groups";
        public const string ManageGroupsReport = "Manage Groups Report";
        public const string AddUserToGroup = "Add User(s) to group";
        public const string DeleteUserGroupsTitle = "Remove User(s) from Groups";
        public const string DeleteUserGroupsConfirmation = "Are you sure you want to delete this SharePoint group(s)?";
        public const string DeleteGroups = "Delete Groups";
        public const string ManageUsers = "Manage Users";
        public const string PermissionLevels = "Permission Levels";
        public const string ListAndItems = "lists and its items";
        public const string SiteAndContents = "sites and its contents";
        public const string NoPermissiontoRemove = "No permissions found for the specified users to remove.";
        public const string RemovePermsException = "Unable to remove permissions.";
        public const string SharePointObjectMsg = "Remove permissions on the selected SharePoint objects only";
        public const string SharePointObjectandContents = "Remove all permissions on the selected SharePoint objects and its contents";
        /// <summary>
        /// SharePointObjectWithTitle and the next line are the formatted counterparts of
        /// SharePointObjectMsg and SharePointObjectandContents above; with ListOrLibrary the first
        /// reads "Remove permissions on the selected list(s)/library(s) only".
        /// </summary>
        public const string SharePointObjectWithTitle = "Remove permissions on the selected {0} only";
        public const string SharePointObjectandContentsWithTitle = "Remove all permissions on the selected SharePoint {0} and its contents";
        public const string RemoveWebPermissions = "Remove Web Permissions";
        public const string RemoveWebPermissionsSuccess = "Selected permissions removed susscessfully.";
        public const string RemoveWebPermissionsError = "Unable to remove permissions.";
        /// <summary>
        /// Members, Owners and Visitors are title-case group words, while Read, Contribute and
        /// Fullcontrol just below are lower case, which suits them as the mid-sentence {0} of
        /// SMGroupDescription.
        /// </summary>
        public const string Members = "Members";
        public const string Owners = "Owners";
        public const string Visitors = "Visitors";
        public const string SetupDefaultGroups = "Setup Default Groups";
        /// <summary>
        /// Read, Contribute and Fullcontrol are lower-case phrases; formatting SMGroupDescription
        /// with Read gives "Use this group to grant people read permissions to the SharePoint site:
        /// ...".
        /// </summary>
        public const string Read = "read";
        public const string Contribute = "contribute";
        public const string Fullcontrol = "full control";
        public const string DefaultGroupsChangedSuccess = "Default groups changed successfully.";
        /// <summary>
        /// The value begins with a space that is part of the string, so it shows with a leading
        /// blank and won't equal the text without it.
        /// </summary>
        public const string DefaultGroupsChangedError = " One or more errors occured while setting default groups";
        public const string DefaultGroupChangedException = "Unable to set deafult groups";
        /// <summary>
        /// Three placeholders: {0} the permission phrase, {1} the link target inside the href
        /// quotes, {2} the visible link text. string.Format inserts arguments exactly as given,
        /// with no HTML encoding, so {1} is placed between the attribute quotes unchanged.
        /// </summary>
        public const string SMGroupDescription = "Use this group to grant people {0} permissions to the SharePoint site: <a href=\"{1}\">{2}</a>";
        public const string GroupAlreadyExists = "Group name is already exists";
        public const string ShareLinks = "Share Links";
        public const string SiteCollectionFeatures = "Site Collection Features";
        public const string SiteFeatures = "Site Features";
        /// <summary>
        /// {0} is the word that completes "Site Feature ... successfully."; it is inserted as
        /// given, with no change of case.
        /// </summary>
        public const string SiteFeatureStatusMsg = "Site Feature {0} successfully.";
        public const string SiteOwners = "Site Owners";
        public const string SuccesfullyAdded = "Successfully Added";
        public const string ListPermissions = "List Permissions";
        public const string SitePermissions = "Site Permissions";
        public const string SharingSettings = "Sharing Settings";
        /// <summary>
        /// Both verbatim strings contain no escapes, so the @ prefix leaves their text as plain
        /// single-line strings.
        /// </summary>
        public const string ExistingExternalUserErrorMsg = @"Anonymous access links and inviting new external users aren't allowed in your organization";
        public const string ExternalUserErrorMsg = @"Anonymous access links aren't allowed in your organization";
        public const string SharingSettingsSuccess = "Sharing Settings saved successfully";
        public const string SiteSharing = "Site Sharing";
        public const string ExternalSharingNotallowed = "External sharing isn't allowed in your organization";
        /// <summary>
        /// {0} is the object name after "Sharing settings for"; formatting with "Home" would give
        /// "Sharing settings for Home".
        /// </summary>
        public const string ViewSharingSettingsTitle = "Sharing settings for {0}";
        public const string RemovePermissionsError = "Unable to remove permissions.";
        public const string NoPermissionFoundToRemove = "No permissions found for the specified users to remove.";
        public const string Uniquepermissions = "Unique permissions";
        public const string UserMembership = "User(s) Membership";
        public const string UserMembershipReport = "User Membership Report";
        public const string ViewPermissions = "View Permissions";
        /// <summary>
        /// {0} is wrapped in single quotes inside the text, so callers pass the bare group name
        /// without quotes.
        /// </summary>
        public const string UnableToGetPermissions = "Unable to get permissions for the group '{0}'.";
        public const string OperationinProgress = "The operation is in progress";
        public const string InheritPermissions = "Inherit Permissions";
        public const string InheritanceCheckBtnName = "Compare Inheritance";
        public const string EditPermissionTooltip = "Edit permissions for the selected users or groups";
        public const string InheritanceCheckTooltip = "Compare permissions with parent web";
        public const string InheritPermisonTooltip = "Delete all unique permissions and inherit permissions from parent";
        public const string GrantPrmsnTooltip = "Grant permissions to users and groups";
        public const string RemoveUserPermissionsTooltip = "Remove permissions for the selected users or groups";
        public const string BreakWithPermissions = "Break With Permissions";
        public const string BreakWithoutPermissions = "Break Without Permissions";
        public const string InheritanceCheckFromParentTooltip = "Stop inheriting parent permissions. Changes made to the parent permissions in the future will not apply";
        public const string InheritPermisonFromParentTooltip = "Copy permissions from parent and then stop inheriting permissions. Changes made to the parent permissions in the future will not apply";
        /// <summary>
        /// {0} appears twice and gets the same argument both times; with ListLibrary: "This
        /// list/library is using the same permissions as its parent site. To manage permissions
        /// directly for this list/library, use break permissions option".
        /// </summary>
        public const string SameParentPermissionsTooltip = "This {0} is using the same permissions as its parent site. To manage permissions directly for this {0}, use break permissions option";
        public const string EditPermissionLvlsGrps = "Edit permissions for the selected groups";
        /// <summary>
        /// Differs from SameParentPermissionsTooltip by the word "site" after {0}; with the site
        /// constant it reads "This site site is using the same permissions...", so it only reads
        /// well with a noun that can precede "site".
        /// </summary>
        public const string SamePermissionsAsParentTooltip = "This {0} site is using the same permissions as its parent site. To manage permissions directly for this {0}, use break permissions option";
        public const string UsersAccessDeniedMsg = "Access Denied, You do not have permission to view the membership of the group";
        public const string NoUsersFound = "No users found";
        /// <summary>
        /// {0} is the group name; the text keeps a space before the question mark, giving "...from
        /// group Owners ?".
        /// </summary>
        public const string RermoveUsersConfirmMsg = "Are you sure you want to remove user(s) from group {0} ?";
        public const string UsersExceptionErrorMsg = "While removing user(s) from the group '{0}' error occured.";
        /// <summary>
        /// {0} is the group and {1} the error detail, which follows "Error Details :" directly.
        /// </summary>
        public const string UnableToRetrievePermissionsMsg = "Unable to retrieve current user permissions on group {0}. Error Details :{1}";
        /// <summary>
        /// ViewMore, ViewLess, Home and CloseTab hold single tokens without spaces, unlike the
        /// sentence-style messages around them, so they match only that exact text.
        /// </summary>
        public const string ViewMore = "ViewMore";
        public const string ViewLess = "ViewLess";
        public const string NoPermissionsToView = "You do not have permission to view the membership of the group";
        public const string NoPermissionsToEdit = "You do not have permission to edit the membership of the group";
        public const string ViewPermissionsOnSites = "View permissions for this group has on sites, lists and items.";
        public const string AddUsersToGrp = "Add users to group";
        public const string AddUsersToGrpPickerLabel = "Add User(s) to the following Groups";
        public const string RemoveSelectedUsers = "Remove selected users from this SharePoint group.";
        public const string InheritPermSuccess = "Inherit permissions completed successfully.";
        public const string InheritPermError = "While inheriting permissions error occured.";
        public const string BreakPermissions = "Break Permissions";
        public const string BreakPermSuccess = "Break Permissions completed Successfully!";
        public const string BreakPermError = "While Breaking permissions error occured.";
        public const string ListDeleteSuccess = "Selected lists deleted successfully";
        public const string SiteDeleteSuccess = "Selected sites deleted successfully";
        public const string ListDeleteError = "While deleting lists error occured";
        public const string SiteDeleteError = "While deleting sites error occured";
        public const string DeleteSelectedSites = "Delete Selected Sites";
        /// <summary>
        /// Failed is lower case, so it can be placed inside a sentence without changing case.
        /// </summary>
        public const string Failed = "failed";
        public const string ListLibrary = "list/library";
        /// <summary>
        /// C# is case-sensitive, so this lower-case member site ("site") and the title-case Site
        /// ("Site") further down are two separate constants with different values.
        /// </summary>
        public const string site = "site";
        /// <summary>
        /// {0} is the group name inside single quotes and {1} the detail after "Details:"; both are
        /// placed as given.
        /// </summary>
        public const string ErrorAddUser = "While adding user to the group '{0}' following error occured. Details:{1}";
        /// <summary>
        /// A single {0} after "Details:" makes this the generic wrapper for error text;
        /// RemovePermError on the next line follows the same shape for permission removal.
        /// </summary>
        public const string ExcptionOccured = "Error occured. Details:{0}";
        public const string RemovePermError = "While removing permissions error occured. Details:{0}";
        public const string SP2007NotSupportedMsg = "SharePoint 2007 is not supported by Cyrenex Security Manager";
        /// <summary>
        /// Ok holds the upper-case "OK", which differs in casing from the member name.
        /// </summary>
        public const string Ok = "OK";
        public const string Home = "Home";
        public const string CloseTab = "CloseTab";
        public const string SMOperationsinProgress = "Some Security Manager operations are in progress";
        public const string UserManagementReport = "Users Report";
        public const string UsersManagement = "Users Management";
        public const string UsersManagementRemoveConfimation = "Are you sure you want to remove user(s) from selected sitecollections?";
        public const string UsersManagementRemoveFromGroupsConfimation = "Are you sure you want to remove user(s) groups selected sitecollections?";
        public const string ExternalUsersInfoTooltip = "View and manage external users who exist in the selected sites. External users are the users outside of your organization.";
        public const string AdministratorsInfoTooltip = "View and manage site collection administrators for the selected sites.";
        public const string AuditReportsInfoTooltip = "View available audit log reports to track all types of events that occurred on SharePoint objects.";
        public const string ListSharingLinksInfoTooltip = "Manage sharing links on items, files, and folders of the selected lists/libraries.";
        public const string WebSharingLinksInfoTooltip = "Manage sharing links on items, files, and folders of the selected web(s).";
        public const string ManageSharePointGroupsInfoTooltip = "View and manage all SharePoint groups for the selected site collections.";
        public const string SitepermissionsInfoTooltip = "View and manage all permissions of the users and groups on the selected sites(lists) and its contents.";
        public const string AccessRequestsInfoTooltip = "View and manage access requests to the selected sites or uniquely permissioned items in the sites.";
        public const string BreakPermissionsInfoTooltip = "Stop inheriting permissions from the parent objects.";
        public const string CleanDeadAccountsInfoTooltip = "View and remove the users that are either disabled or deleted in the active directory and still exists in the selected SharePoint sites.";
        public const string CleanLimitedAccessInfoTooltip = "Remove the limited access that is no longer required in the selected sites (lists).";
        public const string UniquePermissionsInfoTooltip = "View and manage Sites, lists and items that are having unique permissions.";
        public const string ExternalUserpermissionsInfoTooltip = "View and manage all External user permissions on the selected sites (lists) and its contents. External users are the users outside of your organization.";
        public const string UserMembershipsInfoTooltip = "View and manage all the groups that the specified user(s) is a member of.";
        public const string AccessRequestSettingsInfoTooltip = "Manage access request settings for the selected sites.";
        public const string ManageAuditingFeaturesInfoTooltip = "Configure Audit settings for the selected sites and its contents to track user actions on them.";
        /// <summary>
        /// LicenseExpired and DataLimitExceeded are short title-case labels with no placeholders.
        /// </summary>
        public const string LicenseExpired = "License Expired";
        public const string DataLimitExceeded = "Data Limit Exceeded";

        //Built In Views Names
        public const string Default = "All";
        public const string DefaultViewName = "All";

        //Shared link properties
        public const string Item = "Item";
        public const string ItemUrl = "Item Url";
        public const string LinkUrl = "Link Url";
        public const string LinkType = "Link Type";
        public const string SharedWith = "Shared With";
        public const string List = "List";
        public const string ListUrl = "List Url";
        public const string Site = "Site";
        public const string SiteUrl = "Site Url";
        public const string Expiration = "Expiration";
        public const string CreatedBy = "Created By";
        public const string ModifiedBy = "Modified By";
        public const string Created = "Created";
        public const string Modified = "Modified";
        //Abuse Report Properties
        public const string SiteId = "Site Id";
        public const string ItemId = "Item Id";
        public const string ItemType = "Item Type";
        public const string User = "User";
        public const string DocumentLocation = "Document Location";
        public const string Occurred = "Occurred";
        public const string Event = "Event";
        public const string CustomEventName = "Custom Event Name";
        public const string EventSource = "Event Source";
        public const string SourceName = "Source Name";
        public const string EventDetails = "Event Details";
        public const string AppId = "App Id";
        //Access Request Properties
        public const string Person = "Person";
        public const string PersonLoginName = "Person:Login Name";
        /// <summary>
        /// PermissionLevelRequested holds "Permission Level", the same text as PermissionLevel
        /// further down, so the two constants compare equal even though they belong to different
        /// reports.
        /// </summary>
        public const string PermissionLevelRequested = "Permission Level";
        public const string RequestFor = "Request For";
        public const string RequestedUrl = "Requested Url";
        public const string RequestedBy = "Requested By";
        public const string RequestedByLoginName = "Requested By:LoginName";
        public const string Status = "Status";
        public const string Title = "Title";
        public const string CreatedDate = "Created Date";
        public const string ModifiedDate = "Modified Date";
        public const string RequestDate = "Requested on";
        public const string Expires = "Expires";
        public const string PermissionType = "Permission Type";
        //Group Settings Properties
        public const string Name = "Name";
        public const string Description = "Description";
        public const string Owner = "Owner";
        public const string OwnerLoginName = "Owner Login Name";
        public const string SiteCollectionUrl = "Site Collection Url";
        public const string AllowMembersEditMembership = "Allow Members Edit Membership";
        public const string AllowRequestToJoinLeave = "Allow Request To Join Leave";
        public const string AutoAcceptRequestToJoinLeave = "Auto Accept Request To Join Leave";
        public const string OnlyAllowMembersViewMembership = "Only Allow Members View Membership";
        public const string RequestToJoinLeaveEmailSetting = "Request To Join Leave Email Setting";
        //External Users Properties
        public const string LoginName = "Login Name";
        public const string Email = "Email";
        public const string IsSiteAdmin = "Is Site Admin";
        public const string IsExternalUser = "Is External User";
        //Check Permissions Properties
        public const string UserOrGroup = "User/Group";
        public const string UserOrGroupLoginName = "User/Group:Login Name";
        public const string SPObjectType = "Type";
        public const string Web = "Web";
        public const string HasUniquePermission = "Has Unique Permission";
        /// <summary>
        /// Unlike the header texts around it, UserPath holds a dotted member path in the same form
        /// as the Path values of the GroupBy entries below, not a column title.
        /// </summary>
        public const string UserPath = "SKMRoleAssignment.GroupUser.Name";
        //Permission Levels Properties
        public const string PermissionLevel = "Permission Level";
        public const string Hidden = "Hidden";
        public const string RoleTypeKind = "Role Type Kind";
        public const string Order = "Order";
        //User Memberships Properties
        public const string MemberOfGroup = "Member of Group";
        public const string UserLoginName = "User:LoginName";
        public const string UserEmail = "User:Email";
        public const string UserName = "User Name";

        //Mark-As-Updated
        public static bool IsExternalUsersViewsUpdated = false;
        public static bool IsAdministrtorsViewsUpdated = false;
        public static bool IsUserManagementViewsUpdated = false;
        public static bool IsDeadAccountsViewsUpdated = false;
        public static bool IsAccessRequestsViewsUpdated = false;
        public static bool IsUniquePerissionsViewsUpdated = false;
        public static bool IsPermissionsLevelsViewsUpdated = false;
        public static bool IsUserMembershipsViewsUpdated = false;
        public static bool IsCheckPermissionsViewsUpdated = false;
        public static bool IsShareLinkViewsUpdated = false;
        public static bool IsAuditReportsViewsUpdated = false;
        public static bool IsManageGroupsViewsUpdated = false;

        //BuiltIn View Versions
        public const int ManageGroupByOwnerVersionNo = 1;
        public const int ManageGroupBySiteColUrlVersionNo = 1;
        public const int ManageOnlyGroupOwnersVersionNo = 1;
        public const int AdminGroupBySiteCollectionVersionNo = 1;
        public const int AdminFiterByExternalUsersVersionNo = 1;
        public const int ExternalGrpBySiteCollVersionNo = 1;
        public const int ExternalAdminVersionNo = 1;
        public const int UserMngtGrpBySiteCollVersionNo = 1;
        public const int UserMngtFiterByExternalUsersVersionNo = 1;
        public const int DAGrpBySiteCollVersionNo = 1;
        public const int ARGrpBySiteUrlVersionNo = 1;
        public const int ARGrpByPersonVersionNo = 1;
        public const int ARGrpByExpiringTodayVersionNo = 1;
        public const int ARExpiringInAWeekVersionNo = 1;
        public const int UPGrpBySiteObjVersionNo = 1;
        public const int PLGrpBySiteUrlVersionNo = 1;
        public const int UPGrpBySiteUrlVersionNo = 1;
        public const int UPGrpByTypeVersionNo = 1;
        public const int UMGrpBySiteUrlVersionNo = 1;
        public const int UMGrpByMemeberOfGroupVersionNo = 1;
        public const int CPGrpBySiteObjectsVersionNo = 1;
        public const int EUPGrpBySiteObjectsVersionNo = 1;
        public const int SLGrpBySiteObjectsVersionNo = 1;
        public const int SLExpiringInAWeekVersionNo = 1;
        public const int AuditReportsGroupByEventVersionNo = 1;
        public const int ShareLinksAnonymousLinksVersionNo = 1;
        public const int SLExpiredVersionNumber = 1;
        public const int EUPGrpByUserVersionNo = 1;
        public const int GetCheckPermissionOnlyUniquePermissionsVersionNo = 1;
        public const int GetCheckPermissionOnlyInheritingPermissionsVersionNo = 1;

        /// <summary>
        /// AtleaseOneUserMsg and AtleaseOneGroupMsg are fixed prompts; AccessTokenErrorMsg has no
        /// placeholder and is shown as written.
        /// </summary>
        public const string AtleaseOneUserMsg = "Please select at least one User";
        public const string AtleaseOneGroupMsg = "Please select at least one Group";
        public const string SelectedUsers = "Selected User(s)";
        public const string AccessTokenErrorMsg = "Permissions got updated though you need to allow to proceed to migration.";

        /// <summary>
        /// Builds a new list on each call, so a caller that adds or removes entries changes only
        /// its own copy. The twelve entries come in a fixed order: anonymous, then organization,
        /// then specific people, with the edit/view variants grouped within each.
        /// </summary>
        public static List<string> GetLinkTypes()
        {
            var LinkTypes = new List<string>
            {
                "Anonymous Edit",
                "Anonymous Edit With Password",
                "Anonymous View",
                "Anonymous View With Password",
                "Anonymous View Only",
                "Anonymous View Only With Password",
                "Organization Edit",
                "Organization View",
                "Organization View Only",
                "Specific People Edit",
                "Specific People View",
                "Specific People View Only"
            };
            // The list is returned without sorting, so callers see the entries in the order
            // written above.
            return LinkTypes;
        }

        //Status
        public static string NoPendingRequests = "You are all up to date! There are no requests pending.";

        //ViewTypes
        public static List<string> ViewTypes = new List<string>
        {
            "Can Edit",
            "Can View"
        };

        //Analytics Names
        public static string CheckPermissions = "Check Permissions";
        public static string ExternalUserPermissions = "External User Permissions";

        /// <summary>
        /// Another shared list instance with five names written without spaces, for example
        /// "LinkType" rather than the "Link Type" value of the LinkType constant, so these entries
        /// do not equal the header constants above.
        /// </summary>
        public static List<string> ColNames = new List<string>
        {
            "Site",
            "List",
            "Item",
            "LinkType",
            "Expiration"
            };

        #region BuiltIn View Ids

        //ManageGroups
        public static Guid ManageGroupByOwnerId = new Guid("3666a00c-7f27-4506-8436-a3761d7da725");
        public static Guid ManageGroupBySiteColUrlId = new Guid("54229567-5842-4e38-b4c7-8a32cc2cd69a");
        public static Guid ManageOnlyGroupOwnersId = new Guid("d5c4182a-90bd-4537-8f70-1fa4d5fdf0bd");

        //Administrators/External Users
        public static Guid AdminOrExternalGrpBySiteCollId = new Guid("19744d72-dc1d-4efe-92f1-150dda22ce87");
        public static Guid FIlterByExternalUsersId = new Guid("e1dd6440-2653-48ce-92db-dbd0b47b173a");

        //AccessRequests
        public static Guid ARGrpBySiteurlId = new Guid("5e58ebc5-972c-4c86-84df-c294e2c48b84");
        public static Guid ARGrpByPersonId = new Guid("81da23b3-06b7-4b64-baf8-ecb0b0c4238a");
        public static Guid ARExpiringInAWeekId = new Guid("7b3a723f-2f13-4937-8278-13223edab442");
        /// <summary>
        /// ARGrpBySiteObjId is reused for access requests, unique permissions, share links and
        /// check permissions in BuiltInViewNameAndVersions, each time paired with a different
        /// version constant.
        /// </summary>
        public static Guid ARGrpBySiteObjId = new Guid("c3ff9bc9-ac26-47d1-a6ad-7a8128d50bd6");

        //Audit Reports
        public static Guid AuditReportsByEventId = new Guid("3a5f955f-6577-4575-a099-b1cb80c251ba");

        //ShareLinks
        public static Guid ShareLinksAnonymousLinksId = new Guid("e0c44fb2-aa0a-470e-8c0f-50675d812ecc");

        /// <summary>
        /// SLExpiredId and SLExpiringInAWeekId are listed apart from ShareLinksAnonymousLinksId but
        /// are paired with their versions under the second Share Links heading of
        /// BuiltInViewNameAndVersions.
        /// </summary>
        public static Guid SLExpiredId = new Guid("0d292223-4d12-4426-a9d2-521231d0f5a0");
        public static Guid SLExpiringInAWeekId = new Guid("ed3ea963-29f2-4f19-97d7-412fd02cfb67");

        //Check Permissions
        public static Guid PLGrpBySiteUrlId = new Guid("64b34a40-8f9b-404c-8113-668cc485abfe");
        public static Guid UPGrpBySiteUrlId = new Guid("79bad292-ce7d-49fd-a7f7-bddd56b9b3af");
        public static Guid UPGrpByTypeId = new Guid("79bad292-ce7d-49fd-a7f7-bddd56b9b3af");
        public static Guid UMGrpBySiteUrlId = new Guid("f708432e-4e9e-4658-96b0-85263a7ed522");
        public static Guid EUPGrpByUserId = new Guid("26eb36e2-3a99-4d52-aec8-e288c713b0cc");
        public static Guid UMGrpByMemeberOfGroupId = new Guid("91e080fc-df17-4368-b321-b44aa7c04a83");
        public static Guid GetCheckPermissionOnlyUniquePermissionsId = new Guid("70d8d801-17c2-443f-8be1-d0e116e61422");
        public static Guid GetCheckPermissionOnlyInheritingPermissionsId = new Guid("32334fed-3a3f-47a2-93c5-26de6f1b5bb2");
        #endregion

        /// <summary>
        /// Static initializers run in textual order, so this list must stay below the Guid fields:
        /// moved above them, it would capture Guid.Empty for every id. It is a List of pairs, not a
        /// dictionary, so a key may repeat; AdminOrExternalGrpBySiteCollId and ARGrpBySiteObjId
        /// each appear four times and FIlterByExternalUsersId three times. A lookup such as
        /// FirstOrDefault returns the first matching pair, and ToDictionary on the key would throw
        /// ArgumentException. The list is one shared mutable instance.
        /// </summary>
        public static List<KeyValuePair<Guid, int>> BuiltInViewNameAndVersions = new List<KeyValuePair<Guid, int>>()
        {
            //Manage Groups
            new KeyValuePair<Guid,int>(ManageGroupByOwnerId,ManageGroupByOwnerVersionNo),
            new KeyValuePair<Guid,int>(ManageGroupBySiteColUrlId,ManageGroupBySiteColUrlVersionNo),
            new KeyValuePair<Guid,int>(ManageOnlyGroupOwnersId,ManageOnlyGroupOwnersVersionNo),
            //Administrators
            new KeyValuePair<Guid,int>(AdminOrExternalGrpBySiteCollId,AdminGroupBySiteCollectionVersionNo),
            new KeyValuePair<Guid,int>(FIlterByExternalUsersId,AdminFiterByExternalUsersVersionNo),
            //External Users
            new KeyValuePair<Guid,int>(AdminOrExternalGrpBySiteCollId,ExternalGrpBySiteCollVersionNo),
            new KeyValuePair<Guid,int>(AdminOrExternalGrpBySiteCollId,ExternalAdminVersionNo),
            new KeyValuePair<Guid,int>(FIlterByExternalUsersId,ExternalAdminVersionNo),
            //User Management
            new KeyValuePair<Guid,int>(AdminOrExternalGrpBySiteCollId,UserMngtGrpBySiteCollVersionNo),
            //Access Requests
            new KeyValuePair<Guid,int>(ARGrpBySiteurlId,ARGrpBySiteUrlVersionNo),
            new KeyValuePair<Guid,int>(ARGrpByPersonId,ARGrpByPersonVersionNo),
            new KeyValuePair<Guid,int>(ARExpiringInAWeekId,ARGrpByExpiringTodayVersionNo),
            new KeyValuePair<Guid,int>(ARExpiringInAWeekId,ARExpiringInAWeekVersionNo),
            new KeyValuePair<Guid,int>(ARGrpBySiteObjId,EUPGrpBySiteObjectsVersionNo),
            //Unique Permissions
            new KeyValuePair<Guid,int>(ARGrpBySiteObjId,UPGrpBySiteObjVersionNo),
            new KeyValuePair<Guid,int>(ARGrpBySiteObjId,SLGrpBySiteObjectsVersionNo),
            //Audit Reports
            new KeyValuePair<Guid,int>(AuditReportsByEventId,AuditReportsGroupByEventVersionNo),
            //Share Links
            new KeyValuePair<Guid,int>(ShareLinksAnonymousLinksId,ShareLinksAnonymousLinksVersionNo),
            //Check Permissions
            new KeyValuePair<Guid,int>(UPGrpBySiteUrlId,UPGrpBySiteUrlVersionNo),
            new KeyValuePair<Guid,int>(UPGrpByTypeId,UPGrpByTypeVersionNo),
            new KeyValuePair<Guid,int>(EUPGrpByUserId,EUPGrpByUserVersionNo),
            new KeyValuePair<Guid,int>(FIlterByExternalUsersId,EUPGrpByUserVersionNo),
            new KeyValuePair<Guid,int>(PLGrpBySiteUrlId,PLGrpBySiteUrlVersionNo),
            new KeyValuePair<Guid,int>(UMGrpBySiteUrlId,UMGrpBySiteUrlVersionNo),
            new KeyValuePair<Guid,int>(UMGrpByMemeberOfGroupId,UMGrpByMemeberOfGroupVersionNo),
            new KeyValuePair<Guid,int>(ARGrpBySiteObjId,CPGrpBySiteObjectsVersionNo),
            //Share Links
            new KeyValuePair<Guid,int>(SLExpiringInAWeekId,SLExpiringInAWeekVersionNo),
            new KeyValuePair<Guid,int>(SLExpiredId,SLExpiredVersionNumber),
            //Check Permissions
            new KeyValuePair<Guid,int>(GetCheckPermissionOnlyUniquePermissionsId,GetCheckPermissionOnlyUniquePermissionsVersionNo),
            new KeyValuePair<Guid,int>(GetCheckPermissionOnlyInheritingPermissionsId,GetCheckPermissionOnlyInheritingPermissionsVersionNo)
        };

        #region SharePoint Object Types
        /// <summary>
        /// Returns a new list of exactly ten SharePointSiteObject values in the order written, so
        /// each caller gets its own copy and the sequence stays fixed from call to call.
        /// </summary>
        public static List<SharePointSiteObject> GetSPOBjectTypes()
        {
            return new List<SharePointSiteObject>
            {
                SharePointSiteObject.ContentType,
                SharePointSiteObject.Lists,
                SharePointSiteObject.ListItems,
                SharePointSiteObject.PublishingPages,
                SharePointSiteObject.WebParts,
                SharePointSiteObject.SitePages,
                SharePointSiteObject.StorageEntitiesInList,
                SharePointSiteObject.StorageEntitiesInWeb,
                SharePointSiteObject.WebPartsInList,
                SharePointSiteObject.WebPartsInWeb
            };
        }
        #endregion

        #region Enum Values


        /// <summary>
        /// Enum.GetValues returns the declared values sorted by their underlying numeric value, and
        /// Cast&lt;T&gt; plus ToList turn that array into a new typed list. T has no enum
        /// constraint, so calling this with a type that is not an enum compiles but throws
        /// ArgumentException at run time; an enum with no members gives an empty list.
        /// </summary>
        public static List<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList<T>();
        }

        #endregion

        #region Model Specific Filter Column Names

        #region Sharing Links

        /// <summary>
        /// The visible columns for sharing links. Together with the five hidden columns of the next
        /// method they make the fourteen names that GetFilterColumnsForSharingLinks offers as
        /// filters.
        /// </summary>
        public static List<string> GetDefaultColumnsForSharingLinks()
        {
            return new List<string>()
            {
                Item,
                LinkUrl,
                LinkType,
                SharedWith,
                List,
                Site,
                Expiration,
                CreatedBy,
                ModifiedBy
            };
        }

        /// <summary>
        /// The hidden columns are the URL and timestamp headers; none of them repeats a visible
        /// column, so the two lists split the fourteen filter columns with no overlap.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForSharingLinks()
        {
            return new List<string>()
            {
                ItemUrl,
                ListUrl,
                SiteUrl,
                Created,
                Modified
            };
        }

        /// <summary>
        /// Each SMField pairs a header constant with a ControlType: people columns get
        /// PeoplePicker, dates get DatePicker, LinkType gets ComboBox and the rest TextBox. Because
        /// ColumnName uses the same constants as the column lists, renaming a header keeps them in
        /// step.
        /// </summary>
        public static List<SMField> GetFilterColumnsForSharingLinks()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=Item,ControlType=ControlType.TextBox},
                new SMField { ColumnName=ItemUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=LinkUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=LinkType,ControlType=ControlType.ComboBox},
                new SMField { ColumnName=SharedWith,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=List,ControlType=ControlType.TextBox},
                new SMField { ColumnName=ListUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=Site,ControlType=ControlType.TextBox},
                new SMField { ColumnName=SiteUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=Expiration,ControlType=ControlType.DatePicker},
                new SMField { ColumnName=CreatedBy,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=Created,ControlType=ControlType.DatePicker},
                new SMField { ColumnName=ModifiedBy,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=Modified,ControlType=ControlType.DatePicker},
            };
        }

        /// <summary>
        /// Each entry maps a header to a dotted member path rooted at ShareLinkInfo. The paths are
        /// plain strings, so a renamed property is not caught by the compiler. The Item heading
        /// points at ItemUrl and List at ListRelativeUrl, so those headings use URL values, not
        /// titles. Ten of the fourteen filter columns appear here; ItemUrl, SharedWith, ListUrl and
        /// SiteUrl are not listed as their own headings.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForSharingLinks()
        {
            return new List<GroupBy>()
            {
                new GroupBy{DisplayName=Item,Path="ShareLinkInfo.ItemUrl"},
                new GroupBy{DisplayName=LinkUrl,Path="ShareLinkInfo.Url"},
                new GroupBy{DisplayName=LinkType,Path="ShareLinkInfo.LinkType"},
                new GroupBy{DisplayName=List,Path="ShareLinkInfo.ListRelativeUrl"},
                new GroupBy{DisplayName=Site,Path="ShareLinkInfo.SiteUrl"},
                new GroupBy{DisplayName=Expiration,Path="ShareLinkInfo.Expiration"},
                new GroupBy{DisplayName=CreatedBy,Path="ShareLinkInfo.CreatedBy.Name"},
                new GroupBy{DisplayName=Created,Path="ShareLinkInfo.Created"},
                new GroupBy{DisplayName=ModifiedBy,Path="ShareLinkInfo.ModifiedBy.Name"},
                new GroupBy{DisplayName=Modified,Path="ShareLinkInfo.Modified"},
            };
        }

        #endregion

        #region Audit Reports

        /// <summary>
        /// Six visible audit columns; with the six hidden ones from the next method they make the
        /// twelve names used by the audit filter and group-by lists.
        /// </summary>
        public static List<string> GetDefaultColumnsForAuditReports()
        {
            return new List<string>()
            {
                ItemType,
                DocumentLocation,
                User,
                Event,
                EventDetails,
                Occurred
            };
        }

        /// <summary>
        /// The hidden audit columns are the id and source headers, none repeating a visible column.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForAuditReports()
        {
            return new List<string>()
            {
                SiteId,
                ItemId,
                CustomEventName,
                EventSource,
                SourceName,
                AppId
            };
        }


        /// <summary>
        /// Event uses a ComboBox and Occurred a DatePicker; every other audit column, including
        /// User, uses a plain TextBox rather than a people picker.
        /// </summary>
        public static List<SMField> GetFilterColumnsForAuditReports()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=ItemType,ControlType=ControlType.TextBox},
                new SMField { ColumnName=DocumentLocation,ControlType=ControlType.TextBox},
                new SMField { ColumnName=User,ControlType=ControlType.TextBox},
                new SMField { ColumnName=Event,ControlType=ControlType.ComboBox},
                new SMField { ColumnName=EventDetails,ControlType=ControlType.TextBox},
                new SMField { ColumnName=Occurred,ControlType=ControlType.DatePicker},
                new SMField { ColumnName=SiteId,ControlType=ControlType.TextBox},
                new SMField { ColumnName=ItemId,ControlType=ControlType.TextBox},
                new SMField { ColumnName=CustomEventName,ControlType=ControlType.TextBox},
                new SMField { ColumnName=EventSource,ControlType=ControlType.TextBox},
                new SMField { ColumnName=SourceName,ControlType=ControlType.TextBox},
                new SMField { ColumnName=AppId,ControlType=ControlType.TextBox},
            };
        }

        /// <summary>
        /// Unlike the other models, each Path here equals the header text itself, for example "Item
        /// Type" or "Document Location", rather than a dotted member path rooted at a model name.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForAuditReports()
        {
            return new List<GroupBy>()
            {
                new GroupBy{DisplayName=ItemType,Path=ItemType},
                new GroupBy{DisplayName=DocumentLocation,Path=DocumentLocation},
                new GroupBy{DisplayName=User,Path=User},
                new GroupBy{DisplayName=Event,Path=Event},
                new GroupBy{DisplayName=EventDetails,Path=EventDetails},
                new GroupBy{DisplayName=Occurred,Path=Occurred},
                new GroupBy{DisplayName=SiteId,Path=SiteId},
                new GroupBy{DisplayName=ItemId,Path=ItemId},
                new GroupBy{DisplayName=CustomEventName,Path=CustomEventName},
                new GroupBy{DisplayName=EventSource,Path=EventSource},
                new GroupBy{DisplayName=SourceName,Path=SourceName},
                new GroupBy{DisplayName=AppId,Path=AppId},
            };
        }
        #endregion

        #region Access Requests

        /// <summary>
        /// The six visible access request columns; PermissionLevelRequested shows under the header
        /// "Permission Level".
        /// </summary>
        public static List<string> GetDefaultColumnsForAccessRequests()
        {
            return new List<string>()
            {
                Person,
                PermissionLevelRequested,
                RequestFor,
                RequestDate,
                Status,
                SiteUrl
            };
        }

        /// <summary>
        /// Nine hidden columns, giving fifteen in all with the visible six; the two login name
        /// headers and PermissionLevelRequested are the three that the filter and group-by lists
        /// below leave out.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForAccessRequests()
        {
            return new List<string>()
            {
                PersonLoginName,
                RequestedUrl,
                RequestedBy,
                RequestedByLoginName,
                Title,
                CreatedDate,
                ModifiedDate,
                Expires,
                PermissionType
            };
        }

        /// <summary>
        /// Returns a new two-entry list on each call, in the order written; the strings are fixed
        /// text, so any match against them depends on exactly these spellings.
        /// </summary>
        public static List<string> GetPermissionTypes()
        {
            return new List<string>()
            {
                "SharePoint Group",
                "Role Defination"
            };
        }

        /// <summary>
        /// Twelve filter fields; Person and RequestedBy use PeoplePicker, the three date headers
        /// and Expires use DatePicker, and Status and PermissionType use ComboBox.
        /// </summary>
        public static List<SMField> GetFilterColumnsForAccessRequests()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=Person,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=RequestFor,ControlType=ControlType.TextBox},
                new SMField { ColumnName=RequestDate,ControlType=ControlType.DatePicker},
                new SMField { ColumnName=Status,ControlType=ControlType.ComboBox},
                new SMField { ColumnName=SiteUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=RequestedUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=RequestedBy,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=Title,ControlType=ControlType.TextBox},
                new SMField { ColumnName=CreatedDate,ControlType=ControlType.DatePicker},
                new SMField { ColumnName=ModifiedDate,ControlType=ControlType.DatePicker},
                new SMField { ColumnName=Expires,ControlType=ControlType.DatePicker},
                new SMField { ColumnName=PermissionType,ControlType=ControlType.ComboBox},
            };
        }


        /// <summary>
        /// Every path is rooted at SkAccessRequest. Person groups on RequestedFor.Name and
        /// RequestFor on RequestedObjectTitle, so the Person header follows the RequestedFor
        /// member, not a member named Person.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForAccessRequests()
        {
            return new List<GroupBy>()
            {
                new GroupBy{DisplayName=Person,Path="SkAccessRequest.RequestedFor.Name"},
                new GroupBy{DisplayName=RequestFor,Path="SkAccessRequest.RequestedObjectTitle"},
                new GroupBy{DisplayName=RequestDate,Path="SkAccessRequest.RequestDate"},
                new GroupBy{DisplayName=Status,Path="SkAccessRequest.Status"},
                new GroupBy{DisplayName=SiteUrl,Path="SkAccessRequest.SiteUrl"},
                new GroupBy{DisplayName=RequestedUrl,Path="SkAccessRequest.RequestedObjectUrl"},
                new GroupBy{DisplayName=RequestedBy,Path="SkAccessRequest.RequestedBy.Name"},
                new GroupBy{DisplayName=Title,Path="SkAccessRequest.Title"},
                new GroupBy{DisplayName=CreatedDate,Path="SkAccessRequest.CreatedDate"},
                new GroupBy{DisplayName=ModifiedDate,Path="SkAccessRequest.ModifiedDate"},
                new GroupBy{DisplayName=Expires,Path="SkAccessRequest.Expires"},
                new GroupBy{DisplayName=PermissionType,Path="SkAccessRequest.PermissionType"},
            };
        }

        #endregion

        #region  Manage Groups

        /// <summary>
        /// Four visible group columns; the six settings and login headers from the next method stay
        /// hidden.
        /// </summary>
        public static List<string> GetDefaultColumnsForManageGroups()
        {
            return new List<string>()
            {
                Name,
                Description,
                Owner,
                SiteCollectionUrl
            };
        }

        /// <summary>
        /// Hidden group columns: the owner login name plus the five membership setting headers that
        /// the filter list shows as toggles.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForManageGroups()
        {
            return new List<string>()
            {
                OwnerLoginName,
                AllowMembersEditMembership,
                AllowRequestToJoinLeave,
                AutoAcceptRequestToJoinLeave,
                OnlyAllowMembersViewMembership,
                RequestToJoinLeaveEmailSetting
            };
        }

        /// <summary>
        /// Nine filter fields, leaving out OwnerLoginName; the five membership settings use Toggle,
        /// Owner uses PeoplePicker and the rest TextBox.
        /// </summary>
        public static List<SMField> GetFilterColumnsForManageGroups()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=Name,ControlType=ControlType.TextBox},
                new SMField { ColumnName=Description,ControlType=ControlType.TextBox},
                new SMField { ColumnName=Owner,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=SiteCollectionUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=AllowMembersEditMembership,ControlType=ControlType.Toggle},
                new SMField { ColumnName=AllowRequestToJoinLeave,ControlType=ControlType.Toggle},
                new SMField { ColumnName=AutoAcceptRequestToJoinLeave,ControlType=ControlType.Toggle},
                new SMField { ColumnName=OnlyAllowMembersViewMembership,ControlType=ControlType.Toggle},
                new SMField { ColumnName=RequestToJoinLeaveEmailSetting,ControlType=ControlType.Toggle},
            };
        }


        /// <summary>
        /// Paths are rooted at SMGroup; the Owner header groups on OwnerTitle, so grouping follows
        /// the owner's display text rather than the login name.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForManageGroups()
        {
            return new List<GroupBy>()
            {
                new GroupBy{DisplayName=Name,Path="SMGroup.Name"},
                new GroupBy{DisplayName=Description,Path="SMGroup.Description"},
                new GroupBy{DisplayName=Owner,Path="SMGroup.OwnerTitle"},
                new GroupBy{DisplayName=SiteCollectionUrl,Path="SMGroup.SiteCollectionUrl"},
                new GroupBy{DisplayName=AllowMembersEditMembership,Path="SMGroup.AllowMembersEditMembership"},
                new GroupBy{DisplayName=AllowRequestToJoinLeave,Path="SMGroup.AllowRequestToJoinLeave"},
                new GroupBy{DisplayName=AutoAcceptRequestToJoinLeave,Path="SMGroup.AutoAcceptRequestToJoinLeave"},
                new GroupBy{DisplayName=OnlyAllowMembersViewMembership,Path="SMGroup.OnlyAllowMembersViewMembership"},
                new GroupBy{DisplayName=RequestToJoinLeaveEmailSetting,Path="SMGroup.RequestToJoinLeaveEmailSetting"},
            };
        }

        #endregion

        #region External Users

        /// <summary>
        /// External users show the same four visible columns as administrators and user management.
        /// </summary>
        public static List<string> GetDefaultColumnsForExternalUsers()
        {
            return new List<string>()
            {
                Name,
                LoginName,
                Email,
                SiteCollectionUrl
            };
        }

        /// <summary>
        /// The only hidden column is IsSiteAdmin.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForExternalUsers()
        {
            return new List<string>()
            {
                IsSiteAdmin
            };
        }

        /// <summary>
        /// Only three filter fields: Name uses a PeoplePicker, so LoginName and Email have no
        /// filter entries of their own.
        /// </summary>
        public static List<SMField> GetFilterColumnsForExternalUsers()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=Name,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=SiteCollectionUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=IsSiteAdmin,ControlType=ControlType.Toggle},
            };
        }


        /// <summary>
        /// Only two group-by entries, both rooted at SMUser; Name, LoginName and Email are not
        /// offered as headings.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForExternalUsers()
        {
            return new List<GroupBy>()
            {
                new GroupBy{DisplayName=SiteCollectionUrl,Path="SMUser.SiteCollectionUrl"},
                new GroupBy{DisplayName=IsSiteAdmin,Path="SMUser.IsSiteAdmin"},
            };
        }

        #endregion

        #region Administrators

        /// <summary>
        /// Same four visible columns as external users and user management.
        /// </summary>
        public static List<string> GetDefaultColumnsForAdministrators()
        {
            return new List<string>()
            {
                Name,
                LoginName,
                Email,
                SiteCollectionUrl
            };
        }

        /// <summary>
        /// The only hidden column is IsExternalUser.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForAdministrators()
        {
            return new List<string>()
            {
                IsExternalUser
            };
        }

        /// <summary>
        /// Three filter fields; IsExternalUser is a Toggle, Name a PeoplePicker and
        /// SiteCollectionUrl a TextBox.
        /// </summary>
        public static List<SMField> GetFilterColumnsForAdministrators()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=Name,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=SiteCollectionUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=IsExternalUser, ControlType=ControlType.Toggle},
            };
        }


        /// <summary>
        /// The Is External User heading groups on SMUser.IsShareByEmailGuestUser, so the header
        /// text and the member path have different names.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForAdministrators()
        {
            return new List<GroupBy>()
            {
                new GroupBy{DisplayName=SiteCollectionUrl,Path="SMUser.SiteCollectionUrl"},
                new GroupBy{DisplayName=IsExternalUser,Path="SMUser.IsShareByEmailGuestUser"}
            };
        }

        #endregion

        #region User Management

        /// <summary>
        /// User management shows the same four visible columns as the two lists above.
        /// </summary>
        public static List<string> GetDefaultColumnsForUserManagement()
        {
            return new List<string>()
            {
                Name,
                LoginName,
                Email,
                SiteCollectionUrl
            };
        }

        /// <summary>
        /// Both flags stay hidden: IsExternalUser and IsSiteAdmin.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForUserManagement()
        {
            return new List<string>()
            {
                IsExternalUser,
                IsSiteAdmin
            };
        }

        /// <summary>
        /// Four filter fields, combining the toggles of the administrators and external users
        /// filter lists.
        /// </summary>
        public static List<SMField> GetFilterColumnsForUserManagement()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=Name,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=SiteCollectionUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=IsExternalUser, ControlType=ControlType.Toggle},
                new SMField { ColumnName=IsSiteAdmin, ControlType=ControlType.Toggle}
            };
        }


        /// <summary>
        /// The IsExternalUser heading again points at IsShareByEmailGuestUser, and IsSiteAdmin at
        /// the member of the same name.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForUserManagement()
        {
            return new List<GroupBy>()
            {
                new GroupBy{DisplayName=SiteCollectionUrl,Path="SMUser.SiteCollectionUrl"},
                new GroupBy{DisplayName=IsExternalUser,Path="SMUser.IsShareByEmailGuestUser"},
                new GroupBy{DisplayName=IsSiteAdmin,Path="SMUser.IsSiteAdmin"}
            };
        }

        #endregion

        #region Check Permissions

        /// <summary>
        /// Nine visible columns; Group holds the lower-case "group" and PermissionLevels
        /// "Permission Levels", so those headings appear with that exact text.
        /// </summary>
        public static List<string> GetDefaultColumnsForCheckPermissions()
        {
            return new List<string>()
            {
                UserOrGroup,
                User,
                Group,
                Title,
                SPObjectType,
                PermissionLevels,
                Web,
                List,
                HasUniquePermission

            };
        }

        /// <summary>
        /// Four hidden columns: the login name header and the three URL headers.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForCheckPermissions()
        {
            return new List<string>()
            {
                UserOrGroupLoginName,
                SiteUrl,
                ListUrl,
                ItemUrl
            };
        }

        /// <summary>
        /// Twelve filter fields covering both column lists; the three people columns use
        /// PeoplePicker, SPObjectType a ComboBox, HasUniquePermission a Toggle and PermissionLevels
        /// a TextBox.
        /// </summary>
        public static List<SMField> GetFilterColumnsForCheckPermissions()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=UserOrGroup,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=User,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=Group,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=Title,ControlType=ControlType.TextBox},
                new SMField { ColumnName=SPObjectType, ControlType=ControlType.ComboBox},
                new SMField { ColumnName=PermissionLevels, ControlType=ControlType.TextBox},
                new SMField { ColumnName=Web,ControlType=ControlType.TextBox},
                new SMField { ColumnName=List,ControlType=ControlType.TextBox},
                new SMField { ColumnName=HasUniquePermission,ControlType=ControlType.Toggle},
                new SMField { ColumnName=SiteUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=ListUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=ItemUrl,ControlType=ControlType.TextBox}
            };
        }


        /// <summary>
        /// Paths are rooted at SKMRoleAssignment. UserOrGroup and Group both point at Member.Name,
        /// so grouping by either heading gives the same buckets; User points at Member.UsersName
        /// and the Title heading at Scope.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForCheckPermissions()
        {
            return new List<GroupBy>()
            {
               new GroupBy{DisplayName=UserOrGroup,Path="SKMRoleAssignment.Member.Name"},
               new GroupBy{DisplayName=Group,Path="SKMRoleAssignment.Member.Name"},
               new GroupBy{DisplayName=User,Path="SKMRoleAssignment.Member.UsersName"},
               new GroupBy{DisplayName=Title,Path="SKMRoleAssignment.Scope"},
               new GroupBy{DisplayName=SPObjectType,Path="SKMRoleAssignment.SPSiteObject"},
               new GroupBy{DisplayName=PermissionLevels,Path="SKMRoleAssignment.RoleDefs"},
               new GroupBy{DisplayName=Web,Path="SKMRoleAssignment.WebTitle"},
               new GroupBy{DisplayName=List,Path="SKMRoleAssignment.ListTitle"},
               new GroupBy{DisplayName=HasUniquePermission,Path="SKMRoleAssignment.HasUniqueRoleAssignments"},
               new GroupBy{DisplayName=SiteUrl,Path="SKMRoleAssignment.SiteUrl"},
               new GroupBy{DisplayName=ListUrl,Path="SKMRoleAssignment.ListUrl"},
               new GroupBy{DisplayName=ItemUrl,Path="SKMRoleAssignment.ItemUrl"}
            };
        }

        #endregion

        #region Permission Levels

        /// <summary>
        /// Three visible permission level columns.
        /// </summary>
        public static List<string> GetDefaultColumnsForPermissionLevels()
        {
            return new List<string>()
            {
                PermissionLevel,
                Description,
                SiteUrl
            };
        }

        /// <summary>
        /// Hidden, RoleTypeKind and Order stay hidden; with the visible three they make the six
        /// filter columns.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForPermissionLevels()
        {
            return new List<string>()
            {
                Hidden,
                RoleTypeKind,
                Order
            };
        }

        /// <summary>
        /// RoleTypeKind uses a ComboBox, Hidden a Toggle, and Order a plain TextBox even though it
        /// sits alongside numeric-sounding fields.
        /// </summary>
        public static List<SMField> GetFilterColumnsForPermissionLevels()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=PermissionLevel,ControlType=ControlType.TextBox},
                new SMField { ColumnName=Description,ControlType=ControlType.TextBox},
                new SMField { ColumnName=RoleTypeKind, ControlType=ControlType.ComboBox},
                new SMField { ColumnName=SiteUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=Hidden,ControlType=ControlType.Toggle},
                new SMField { ColumnName=Order,ControlType=ControlType.TextBox}
            };
        }

        /// <summary>
        /// All six paths are rooted at Permission, each member matching its header's wording except
        /// PermissionLevel, which maps to Permission.Name.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForPermissionLevels()
        {
            return new List<GroupBy>()
            {
               new GroupBy{DisplayName=PermissionLevel,Path="Permission.Name"},
               new GroupBy{DisplayName=Description,Path="Permission.Description"},
               new GroupBy{DisplayName=RoleTypeKind,Path="Permission.RoleTypeKind"},
               new GroupBy{DisplayName=SiteUrl,Path="Permission.SiteUrl"},
               new GroupBy{DisplayName=Order,Path="Permission.Order"},
               new GroupBy{DisplayName=Hidden,Path="Permission.Hidden"}
            };
        }

        #endregion

        #region Unique Permissions

        /// <summary>
        /// Four visible unique permission columns: title, object type, web and list.
        /// </summary>
        public static List<string> GetDefaultColumnsForUniquePermissions()
        {
            return new List<string>()
            {
                Title,
                SPObjectType,
                Web,
                List
            };
        }

        /// <summary>
        /// The three URL headers stay hidden.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForUniquePermissions()
        {
            return new List<string>()
            {
                SiteUrl,
                ListUrl,
                ItemUrl
            };
        }

        /// <summary>
        /// Seven filter fields, one per visible or hidden column; only SPObjectType uses a
        /// ComboBox.
        /// </summary>
        public static List<SMField> GetFilterColumnsForUniquePermissions()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=Title,ControlType=ControlType.TextBox},
                new SMField { ColumnName=SPObjectType, ControlType=ControlType.ComboBox},
                new SMField { ColumnName=Web,ControlType=ControlType.TextBox},
                new SMField { ColumnName=SiteUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=List,ControlType=ControlType.TextBox},
                new SMField { ColumnName=ListUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=ItemUrl,ControlType=ControlType.TextBox}
            };
        }

        /// <summary>
        /// Paths are rooted at SMItem; the Web heading groups on WebTitle and List on ListTitle,
        /// while the URL headings point at their URL members.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForUniquePermissions()
        {
            return new List<GroupBy>()
            {
               new GroupBy{DisplayName=Title,Path="SMItem.Title"},
               new GroupBy{DisplayName=SPObjectType,Path="SMItem.SPSiteObject"},
               new GroupBy{DisplayName=Web,Path="SMItem.WebTitle"},
               new GroupBy{DisplayName=SiteUrl,Path="SMItem.SiteUrl"},
               new GroupBy{DisplayName=List,Path="SMItem.ListTitle"},
               new GroupBy{DisplayName=ListUrl,Path="SMItem.ListUrl"},
               new GroupBy{DisplayName=ItemUrl,Path="SMItem.ItemUrl"}
            };
        }

        #endregion

        #region User Memberships

        /// <summary>
        /// Three visible membership columns.
        /// </summary>
        public static List<string> GetDefaultColumnsForUserMemberships()
        {
            return new List<string>()
            {
                User,
                MemberOfGroup,
                SiteUrl
            };
        }

        /// <summary>
        /// The user's login name and email stay hidden.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForUserMemberships()
        {
            return new List<string>()
            {
                UserLoginName,
                UserEmail
            };
        }

        /// <summary>
        /// Three filter fields; User and MemberOfGroup both use PeoplePicker.
        /// </summary>
        public static List<SMField> GetFilterColumnsForUserMemberships()
        {
            return new List<SMField>()
            {
               new SMField { ColumnName=User,ControlType=ControlType.PeoplePicker},
               new SMField { ColumnName=MemberOfGroup,ControlType=ControlType.PeoplePicker},
               new SMField { ColumnName=SiteUrl,ControlType=ControlType.TextBox},
            };
        }

        /// <summary>
        /// Two model roots are mixed here: User groups on SMUser.Name, while MemberOfGroup and
        /// SiteUrl come from SMGroup, so one row carries both a user and a group.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForUserMemberships()
        {
            return new List<GroupBy>()
            {
              new GroupBy{DisplayName=User,Path="SMUser.Name"},
              new GroupBy{DisplayName=MemberOfGroup,Path="SMGroup.Name"},
              new GroupBy{DisplayName=SiteUrl,Path="SMGroup.SiteCollectionUrl"},
            };
        }

        #endregion

        #region Clone Permissions

        /// <summary>
        /// Only three visible clone columns: title, object type and permission levels.
        /// </summary>
        public static List<string> GetDefaultColumnsForClonePermissions()
        {
            return new List<string>()
            {
                Title,
                SPObjectType,
                PermissionLevels
            };
        }

        /// <summary>
        /// Seven hidden columns, including the web, list and item titles and the URL headers.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForClonePermissions()
        {
            return new List<string>()
            {
               UserOrGroupLoginName,
               Web,
               List,
               Item,
               SiteUrl,
               ListUrl,
               ItemUrl
            };
        }

        /// <summary>
        /// Nine filter fields, leaving out UserOrGroupLoginName; PermissionLevels uses a ComboBox
        /// here, while the check permissions filter gives it a TextBox.
        /// </summary>
        public static List<SMField> GetFilterColumnsForClonePermissions()
        {
            return new List<SMField>()
            {
               new SMField { ColumnName=Title,ControlType=ControlType.TextBox},
               new SMField { ColumnName=SPObjectType, ControlType=ControlType.ComboBox},
               new SMField { ColumnName=PermissionLevels, ControlType=ControlType.ComboBox},
               new SMField { ColumnName=Web,ControlType=ControlType.TextBox},
               new SMField { ColumnName=List,ControlType=ControlType.TextBox},
               new SMField { ColumnName=Item,ControlType=ControlType.TextBox},
               new SMField { ColumnName=SiteUrl,ControlType=ControlType.TextBox},
               new SMField { ColumnName=ListUrl,ControlType=ControlType.TextBox},
               new SMField { ColumnName=ItemUrl,ControlType=ControlType.TextBox}
            };
        }

        /// <summary>
        /// Paths are rooted at SKMRoleAssignment as in check permissions, but the Item heading
        /// points at ItemTitle here, while in sharing links the Item heading points at a URL.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForClonePermissions()
        {
            return new List<GroupBy>()
            {
                new GroupBy{DisplayName=Title,Path="SKMRoleAssignment.Scope"},
                new GroupBy{DisplayName=SPObjectType,Path="SKMRoleAssignment.SPSiteObject"},
                new GroupBy{DisplayName=PermissionLevels,Path="SKMRoleAssignment.RoleDefs"},
                new GroupBy{DisplayName=Web,Path="SKMRoleAssignment.WebTitle"},
                new GroupBy{DisplayName=List,Path="SKMRoleAssignment.ListTitle"},
                new GroupBy{DisplayName=Item,Path="SKMRoleAssignment.ItemTitle"},
                new GroupBy{DisplayName=SiteUrl,Path="SKMRoleAssignment.SiteUrl"},
                new GroupBy{DisplayName=ListUrl,Path="SKMRoleAssignment.ListUrl"},
                new GroupBy{DisplayName=ItemUrl,Path="SKMRoleAssignment.ItemUrl"},
            };
        }

        #endregion

        #region Clone Groups

        /// <summary>
        /// Only the name and site collection URL are visible for clone groups.
        /// </summary>
        public static List<string> GetDefaultColumnsForCloneGroups()
        {
            return new List<string>()
            {
                Name,
                SiteCollectionUrl,
            };
        }

        /// <summary>
        /// The other eight group headers stay hidden, so the visible and hidden lists together
        /// cover the same ten headers as Manage Groups.
        /// </summary>
        public static List<string> GetDefaultHideColumnsForCloneGroups()
        {
            return new List<string>()
            {
                Description,
                Owner,
                OwnerLoginName,
                AllowMembersEditMembership,
                AllowRequestToJoinLeave,
                AutoAcceptRequestToJoinLeave,
                OnlyAllowMembersViewMembership,
                RequestToJoinLeaveEmailSetting
            };
        }

        /// <summary>
        /// The filter fields match GetFilterColumnsForManageGroups entry for entry, so a change to
        /// one list does not carry over to the other by itself.
        /// </summary>
        public static List<SMField> GetFilterColumnsForCloneGroups()
        {
            return new List<SMField>()
            {
                new SMField { ColumnName=Name,ControlType=ControlType.TextBox},
                new SMField { ColumnName=Description,ControlType=ControlType.TextBox},
                new SMField { ColumnName=Owner,ControlType=ControlType.PeoplePicker},
                new SMField { ColumnName=SiteCollectionUrl,ControlType=ControlType.TextBox},
                new SMField { ColumnName=AllowMembersEditMembership,ControlType=ControlType.Toggle},
                new SMField { ColumnName=AllowRequestToJoinLeave,ControlType=ControlType.Toggle},
                new SMField { ColumnName=AutoAcceptRequestToJoinLeave,ControlType=ControlType.Toggle},
                new SMField { ColumnName=OnlyAllowMembersViewMembership,ControlType=ControlType.Toggle},
                new SMField { ColumnName=RequestToJoinLeaveEmailSetting,ControlType=ControlType.Toggle},
            };
        }


        /// <summary>
        /// The group-by entries repeat GetGroupByColumnsForManageGroups exactly, with the same
        /// SMGroup paths in the same order.
        /// </summary>
        public static List<GroupBy> GetGroupByColumnsForCloneGroups()
        {
            return new List<GroupBy>()
            {
                new GroupBy{DisplayName=Name,Path="SMGroup.Name"},
                new GroupBy{DisplayName=Description,Path="SMGroup.Description"},
                new GroupBy{DisplayName=Owner,Path="SMGroup.OwnerTitle"},
                new GroupBy{DisplayName=SiteCollectionUrl,Path="SMGroup.SiteCollectionUrl"},
                new GroupBy{DisplayName=AllowMembersEditMembership,Path="SMGroup.AllowMembersEditMembership"},
                new GroupBy{DisplayName=AllowRequestToJoinLeave,Path="SMGroup.AllowRequestToJoinLeave"},
                new GroupBy{DisplayName=AutoAcceptRequestToJoinLeave,Path="SMGroup.AutoAcceptRequestToJoinLeave"},
                new GroupBy{DisplayName=OnlyAllowMembersViewMembership,Path="SMGroup.OnlyAllowMembersViewMembership"},
                new GroupBy{DisplayName=RequestToJoinLeaveEmailSetting,Path="SMGroup.RequestToJoinLeaveEmailSetting"},
            };
        }

        #endregion
        #endregion
        #endregion
    }
}
