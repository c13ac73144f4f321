/*
 * Message texts that the Security Manager uses for the toasts it queues after an action, with a
 * Success and an Error text for each kind of action.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.SMNotifications
{
    /// <summary>The texts of the toasts a Security Manager action ends with ({0}: the group's name).</summary>
    public static class SMNotificationMessages
    {
        public const string SuccessGrantPermissions = "Permissions granted successfully.";
        public const string ErrorGrantPermissions = "Some permissions could not be granted. Open the report for details.";
        public const string SuccessRemovePermissions = "Permissions removed successfully.";
        public const string ErrorRemovePermissions = "Some permissions could not be removed. Open the report for details.";
        /// <summary>
        /// Filled in with string.Format and the group's name: "Owners" gives "User(s) removed from
        /// the group 'Owners' successfully."
        /// </summary>
        public const string SuccessRemoveUserFromGroup = "User(s) removed from the group '{0}' successfully.";
        public const string ErrorRemoveUserFromGroup = "Some users could not be removed from the group '{0}'.";
        /// <summary>
        /// AddUsersToGroup picks this text or ErrorAddUserToGroups from the service's boolean
        /// result; ErrorAddUserToGroups is also used when the call throws.
        /// </summary>
        public const string SuccessAddUserToGroups = "User(s) added to the group(s) successfully.";
        public const string ErrorAddUserToGroups = "Some users could not be added to the group(s).";
        public const string ErrorRemoveUserFromGroups = "Some users could not be removed from the group(s).";
        public const string SuccessEditShareLinks = "Share links updated successfully.";
        public const string ErrorEditShareLinks = "Some share links could not be updated. Open the report for details.";
        public const string SuccessUpdateSharingSettings = "Sharing settings updated successfully.";
        public const string ErrorUpdateSharingSettings = "Some sharing settings could not be updated. Open the report for details.";
    }
}
