/*
 * Backs a child-window dialog that edits one existing share link: it copies the link's sharing
 * info into bindable state, lets the user change view/edit mode, expiration, password and members,
 * then sends the changes through the security-manager service. The constructor seeds every field
 * from ShareLink.ShareLinkInfo and then calls SetItemsVisibility, which works out which controls
 * are shown or enabled. Membership edits live in three lists: LinkMembers is what the dialog
 * displays, while AddedMembers and RemovedMembers hold the changes that go into the request.
 * PasswordChanged and ValidatePassword keep the strength feedback current, and EditLinkDetails
 * builds the ShareLinkRequest, records a report and raises the success or error notification.
 */
using Caliburn.Micro;
using Microsoft.Web.WebView2.Core;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.SKModels.Requests;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.SMNotifications;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ShareLinksDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.EditShareLinksDialog
{
    public class EditShareLinksDialogViewModel : SecurityManagerDialogBase
    {
        public Connection Connection { get; set; }
        private PeoplePicker memberPicker { get; set; }
        public PeoplePicker MemberPicker
        {
            get { return memberPicker; }
            set { memberPicker = value; NotifyOfPropertyChange(() => MemberPicker); }
        }
        public List<string> ViewTypes { get; set; }

        private string selectedViewType { get; set; }
        /// <summary>
        /// Holds "Can Edit" or "Can View" when the constructor sets it; EditLinkDetails treats only
        /// the exact text "Can Edit" as an edit link, so any other ViewTypes entry saves a view
        /// link.
        /// </summary>
        public string SelectedViewType
        {
            get { return selectedViewType; }
            set { selectedViewType = value; NotifyOfPropertyChange(() => SelectedViewType); }
        }
        private List<string> siteCollectionUrls { get; set; }
        public List<string> SiteCollectionUrls
        {
            get { return siteCollectionUrls; }
            set { siteCollectionUrls = value; NotifyOfPropertyChange(() => SiteCollectionUrls); }
        }
        private ShareLink shareLink { get; set; }
        public ShareLink ShareLink
        {
            get { return shareLink; }
            set { shareLink = value; NotifyOfPropertyChange(() => ShareLink); }
        }
        private DateTime? expirationDate { get; set; }
        public DateTime? ExpirationDate
        {
            get { return expirationDate; }
            set { expirationDate = value; NotifyOfPropertyChange(() => ExpirationDate); }
        }
        private BindableCollection<ObjectSharingInformationUser> linkMembers { get; set; }
        /// <summary>
        /// Starts as a copy of the link's existing members and also gains members added in this
        /// dialog, so it mixes original and new entries.
        /// </summary>
        public BindableCollection<ObjectSharingInformationUser> LinkMembers
        {
            get { return linkMembers; }
            set { linkMembers = value; NotifyOfPropertyChange(() => LinkMembers); }
        }
        private List<ObjectSharingInformationUser> removedMembers { get; set; }
        /// <summary>
        /// Holds only original members the user removed; a member added and then removed in the
        /// same session is taken out of AddedMembers instead, so it ends up in neither list.
        /// </summary>
        public List<ObjectSharingInformationUser> RemovedMembers
        {
            get { return removedMembers; }
            set { removedMembers = value; NotifyOfPropertyChange(() => RemovedMembers); }
        }
        private List<ObjectSharingInformationUser> addedMembers { get; set; }
        /// <summary>
        /// Members added in this session, each wrapping the picked SMPrincipal; EditLinkDetails
        /// sends their Principal objects as AddedPrincipals.
        /// </summary>
        public List<ObjectSharingInformationUser> AddedMembers
        {
            get { return addedMembers; }
            set { addedMembers = value; NotifyOfPropertyChange(() => AddedMembers); }
        }
        private string password { get; set; }
        public string Password
        {
            get { return password; }
            // Clearing the value shows the enter-password prompt and wipes the error message and
            // modified-by details; any non-empty value, including the masked placeholder, hides
            // the prompt.
            set
            {
                password = value;
                if (string.IsNullOrEmpty(value))
                {
                    CanShowEnterPassword = true;
                    PasswordErrorMsg = null;
                    PasswordModifiedBy = null;
                    CanShowModifiedBy = false;
                }
                else
                {
                    CanShowEnterPassword = false;
                }
                NotifyOfPropertyChange(() => Password);
            }
        }
        private string passwordModifiedBy { get; set; }
        public string PasswordModifiedBy
        {
            get { return passwordModifiedBy; }
            set
            {
                passwordModifiedBy = value;
                NotifyOfPropertyChange(() => PasswordModifiedBy);
            }
        }
        private bool canShowModifiedBy { get; set; }
        public bool CanShowModifiedBy
        {
            get { return canShowModifiedBy; }
            set { canShowModifiedBy = value; NotifyOfPropertyChange(() => CanShowModifiedBy); }
        }
        private bool canEnableEditLink { get; set; }
        /// <summary>
        /// Only SetItemsVisibility and direct assignment set this; the CanEnableViewEdit,
        /// CanEnableShareWith and CanShowShareWith setters just raise its change notification again
        /// without recomputing it.
        /// </summary>
        public bool CanEnableEditLink
        {
            get { return canEnableEditLink; }
            set { canEnableEditLink = value; NotifyOfPropertyChange(() => CanEnableEditLink); }
        }
        private bool canEnableViewEdit { get; set; }
        public bool CanEnableViewEdit
        {
            get { return canEnableViewEdit; }
            set { canEnableViewEdit = value; NotifyOfPropertyChange(() => CanEnableViewEdit); NotifyOfPropertyChange(() => CanEnableEditLink); }
        }
        private bool canEnableShareWith { get; set; }
        public bool CanEnableShareWith
        {
            get { return canEnableShareWith; }
            set { canEnableShareWith = value; NotifyOfPropertyChange(() => CanEnableShareWith); NotifyOfPropertyChange(() => CanEnableEditLink); }
        }

        private bool canShowExpiration { get; set; }
        public bool CanShowExpiration
        {
            get { return canShowExpiration; }
            set { canShowExpiration = value; NotifyOfPropertyChange(() => CanShowExpiration); }
        }
        private bool canShowPassword { get; set; }
        public bool CanShowPassword
        {
            get { return canShowPassword; }
            set { canShowPassword = value; NotifyOfPropertyChange(() => CanShowPassword); }
        }
        private bool canShowShareWith { get; set; }
        public bool CanShowShareWith
        {
            get { return canShowShareWith; }
            set { canShowShareWith = value; NotifyOfPropertyChange(() => CanShowShareWith); NotifyOfPropertyChange(() => CanEnableEditLink); }
        }
        private bool canShowPicker { get; set; }
        public bool CanShowPicker
        {
            get { return canShowPicker; }
            set { canShowPicker = value; NotifyOfPropertyChange(() => CanShowPicker); }
        }
        private bool canEnableDownload { get; set; }
        public bool CanEnableDownload
        {
            get { return canEnableDownload; }
            set { canEnableDownload = value; NotifyOfPropertyChange(() => CanEnableDownload); }
        }
        private bool canShowDownload { get; set; }
        public bool CanShowDownload
        {
            get { return canShowDownload; }
            set { canShowDownload = value; NotifyOfPropertyChange(() => CanShowDownload); }
        }
        private bool canShowPassswordError { get; set; } = false;
        public bool CanShowPassswordError
        {
            get { return canShowPassswordError; }
            set { canShowPassswordError = value; NotifyOfPropertyChange(() => CanShowPassswordError); }
        }
        private string passwordErrorMsg { get; set; }
        public string PasswordErrorMsg
        {
            get { return passwordErrorMsg; }
            set { passwordErrorMsg = value; NotifyOfPropertyChange(() => PasswordErrorMsg); }
        }
        private string strengthColor { get; set; }
        /// <summary>
        /// Set by SetErrorColor from the count of character classes in the password.
        /// </summary>
        public string StrengthColor
        {
            get { return strengthColor; }
            set { strengthColor = value; NotifyOfPropertyChange(() => StrengthColor); }
        }

        private bool canShowEnterPassword { get; set; }
        public bool CanShowEnterPassword
        {
            get { return canShowEnterPassword; }
            set { canShowEnterPassword = value; NotifyOfPropertyChange(() => CanShowEnterPassword); }
        }

        /// <summary>
        /// Order matters here: ShareLink must be assigned first because every later step reads
        /// ShareLinkInfo, and SetItemsVisibility runs only after all link state is copied.
        /// </summary>
        public EditShareLinksDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator,
            Connection connection,
            List<string> siteCollectionUrls, ShareLink shareLink) : base(eventAggregator, migrationBaseFactory)
        {
            Connection = connection;
            ShareLink = shareLink;
            ViewTypes = Constant.ViewTypes;
            SelectedViewType = ShareLink.ShareLinkInfo.IsEditLink ? "Can Edit" : "Can View";
            // External e-mail entry in the picker is allowed only when the link info permits
            // external principals.
            MemberPicker = new PeoplePicker(migrationBaseFactory, Connection, siteCollectionUrls, true, PrincipalType.User | PrincipalType.SecurityGroup, true)
            {
                AllowExternalEmails = shareLink.ShareLinkInfo.CanAddExternalPrincipal
            };
            LinkMembers = new BindableCollection<ObjectSharingInformationUser>(ShareLink.ShareLinkInfo.LinkMembers);
            ExpirationDate = ShareLink.ShareLinkInfo.Expiration;
            RemovedMembers = new List<ObjectSharingInformationUser>();
            PasswordModifiedBy = ShareLink.ShareLinkInfo.PasswordLastModifiedBy?.Name;
            // A required password is shown as the ten-X placeholder, never as real text; when none
            // is required, the empty value goes through the Password setter, which clears the
            // PasswordModifiedBy that was just assigned.
            Password = ShareLink.ShareLinkInfo.RequiresPassword ? "XXXXXXXXXX" : string.Empty;
            CanShowModifiedBy = !string.IsNullOrEmpty(Password);
            AddedMembers = new List<ObjectSharingInformationUser>();
            SetItemsVisibility();
            PopupHeight = 680;
            FetchResolutionsAndSetPopupMeasuremnets();
            
        }
        /// <summary>
        /// Derives visibility and enablement from the link type. Example: an anonymous link with a
        /// password gives CanShowPassword and CanShowExpiration true, CanEnableViewEdit false and
        /// CanEnableShareWith true, so CanEnableEditLink is true. An organization link with no
        /// password and no download blocking gives all four false, so CanEnableEditLink is false.
        /// </summary>
        private void SetItemsVisibility()
        {
            var allowAnonymousAccess = ShareLink.ShareLinkInfo.AllowsAnonymousAccess;
            var isOrganizationLink = IsOrganizationLink();
            CanShowPassword = allowAnonymousAccess && ShareLink.ShareLinkInfo.RequiresPassword;
            CanShowExpiration = allowAnonymousAccess;
            CanShowPicker = ShareLink.ShareLinkInfo.RestrictedShareMembership;
            CanShowDownload = ShareLink.ShareLinkInfo.CanBlocksDownload;
            // The download option may be shown but is never enabled from this dialog.
            CanEnableDownload = false;
            // View/edit mode can be changed only for links that block no downloads, are neither
            // anonymous nor organization-wide, and do not force checkout.
            CanEnableViewEdit = !ShareLink.ShareLinkInfo.CanBlocksDownload && !(allowAnonymousAccess || isOrganizationLink) && !ShareLink.ShareLinkInfo.ForceCheckout;
            CanShowShareWith = !string.IsNullOrEmpty(ShareLink.ShareLinkInfo.LinkMember);
            CanEnableShareWith = !(allowAnonymousAccess || isOrganizationLink) || ShareLink.ShareLinkInfo.RequiresPassword || CanShowDownload;
            // Equivalent to CanEnableViewEdit, or share-with both enabled and shown, or password
            // shown, or expiration shown.
            CanEnableEditLink = !(!CanEnableViewEdit && (!CanEnableShareWith || !CanShowShareWith) && !CanShowPassword) || CanShowExpiration;
        }

        /// <summary>
        /// Reads the backing field, which holds the same object as the ShareLink property.
        /// </summary>
        private bool IsOrganizationLink()
        {
            return shareLink.ShareLinkInfo.LinkKind == SharingLinkKind.OrganizationEdit || shareLink.ShareLinkInfo.LinkKind == SharingLinkKind.OrganizationView;
        }

        /// <summary>
        /// Matches by Email when the listed entry is external and by LoginName otherwise, using
        /// EqualInvariant. If the user was added in this session, the pending add is cancelled;
        /// otherwise the user is queued for removal. With no match in LinkMembers, nothing leaves
        /// the displayed list, but the user is still queued in RemovedMembers.
        /// </summary>
        public void RemoveUser(ObjectSharingInformationUser objectSharingInformationUser)
        {
            LinkMembers.Remove(LinkMembers.FirstOrDefault(s => s.IsExternal ? s.Email.EqualInvariant(objectSharingInformationUser.Email) : s.LoginName.EqualInvariant(objectSharingInformationUser.LoginName)));
            if (AddedMembers.Any(s => s.IsExternal ? s.Email.EqualInvariant(objectSharingInformationUser.Email) : s.LoginName.EqualInvariant(objectSharingInformationUser.LoginName)))
            {
                AddedMembers.Remove(AddedMembers.FirstOrDefault(s => s.IsExternal ? s.Email.EqualInvariant(objectSharingInformationUser.Email) : s.LoginName.EqualInvariant(objectSharingInformationUser.LoginName)));
            }
            else
            {
                RemovedMembers.Add(objectSharingInformationUser);
            }
        }

        /// <summary>
        /// Clears the single selection first, then replaces SelectedItems with a fresh copy so the
        /// change goes through the property setter rather than only changing the existing
        /// collection.
        /// </summary>
        public void DeleteSelectedUser(SMPrincipal principal)
        {
            MemberPicker.SelectedItem = null;
            MemberPicker.SelectedItems.Remove(principal);
            MemberPicker.SelectedItems = new BindableCollection<SMPrincipal>(MemberPicker.SelectedItems);
        }

        /// <summary>
        /// Any key-up while the search text is empty drops the most recently selected principal,
        /// one per key-up.
        /// </summary>
        public void EditorKeyUp()
        {
            if (MemberPicker.SelectedItems.Count > 0 && string.IsNullOrEmpty(MemberPicker.SearchText))
            {
                DeleteSelectedUser(MemberPicker.SelectedItems.LastOrDefault());
            }
        }

        /// <summary>
        /// Adds each picked principal whose Id is not already a member; since added members also go
        /// into LinkMembers, picking someone twice never creates a duplicate. Any addition turns
        /// the share-with section on.
        /// </summary>
        public void AddMember()
        {
            foreach (var item in MemberPicker.SelectedItems)
            {
                if (LinkMembers.Count == 0 || !LinkMembers.Any(s => s.Id == item.Id))
                {
                    CanEnableShareWith = CanShowShareWith = true;
                    var linkMember = new ObjectSharingInformationUser() { Id = item.Id, Principal = item };
                    LinkMembers.Add(linkMember);
                    AddedMembers.Add(linkMember);
                }
            }
            // SearchText is set to a space and then to empty, so the final assignment is a real
            // change even when the text was already empty.
            if (MemberPicker.SelectedItems.Count > 0)
            {
                MemberPicker.SelectedItem = new SMPrincipal();
                MemberPicker.SelectedItems = new BindableCollection<SMPrincipal>();
                MemberPicker.SearchText = " ";
                MemberPicker.SearchText = string.Empty;
            }
        }

        /// <summary>
        /// A password is required only when the password section is shown.
        /// </summary>
        private bool IsValid()
        {
            return !CanShowPassword || !string.IsNullOrEmpty(Password);
        }

        /// <summary>
        /// Counts the character classes present (digit, lowercase, uppercase, non-alphanumeric),
        /// from 0 to 4, and casts the count to PasswordType. Example: "abc123" scores 2 and "Ab1!"
        /// scores 4.
        /// </summary>
        private PasswordType ValidatePassword()
        {
            int count = 0;
            if (Password.Any(s => char.IsNumber(s))) count++;
            if (Password.Any(s => char.IsLower(s))) count++;
            if (Password.Any(s => char.IsUpper(s))) count++;
            if (Password.Any(p => !char.IsLetterOrDigit(p))) count++;
            SetErrorColor(count);
            return (PasswordType)count;
        }

        /// <summary>
        /// Counts outside 1 to 4, such as 0, leave StrengthColor unchanged.
        /// </summary>
        private void SetErrorColor(int count)
        {
            switch (count)
            {
                case 1:
                    StrengthColor = "#a80000";
                    break;
                case 2:
                    StrengthColor = "#ea4300";
                    break;
                case 3:
                    StrengthColor = "#0078d4";
                    break;
                case 4:
                    StrengthColor = "#107c10";
                    break;
            }
        }

        public void PasswordChanged()
        {
            CanShowPassswordError = true;
            // Any substring of the placeholder, including the empty string, counts as untouched:
            // deleting one X from the mask clears the whole field, so the user must type a new
            // password from scratch.
            if ("XXXXXXXXXX".Contains(Password))
            {
                Password = string.Empty;
                PasswordErrorMsg = string.Empty;
                CanShowPassswordError = true;
            }
            if (!string.IsNullOrEmpty(Password))
            {
                CanShowPassswordError = false;
                // The error message shows the name of the PasswordType value for the strength
                // score.
                PasswordErrorMsg = ValidatePassword().ToString();
            }
        }
        /// <summary>
        /// Does nothing when validation fails. ShareLink.ShareLinkInfo is modified in place before
        /// the request is sent, so the caller's object keeps the new expiration and edit flag even
        /// if the call fails. The finally block updates the report, shows notifications and clears
        /// IsLoading on every path, including cancellation and errors.
        /// </summary>
        public async void EditLinkDetails()
        {
            if (IsValid())
            {
                try
                {
                    IsLoading = true;
                    InitializeCancellationToken();
                    ShareLink.ShareLinkInfo.Expiration = expirationDate;
                    using (var securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                    {
                        // The report is created before the service call so that UpdateReport in
                        // the finally block has a report to update.
                        await CreateReport(SecurityActionType.EditShareLink, SecuritySessionType.Files);
                        ShareLink.ShareLinkInfo.IsEditLink = SelectedViewType == "Can Edit";
                        // CanUpdatePassword is true only for a newly typed password; an empty
                        // value or the untouched placeholder leaves the stored password as it is.
                        var response = await securityManager.ShareLink(Connection, new ShareLinkRequest()
                        {
                            SharingLinkInformation = ShareLink.ShareLinkInfo,
                            AddedPrincipals = AddedMembers.Select(s => s.Principal).ToList(),
                            Password = Password,
                            RemovedPrincipals = removedMembers,
                            CanUpdatePassword = !string.IsNullOrEmpty(Password) && Password != "XXXXXXXXXX"
                        });
                        // A null response counts as failure and raises an error notification
                        // without throwing.
                        if (response is not null)
                        {
                            Proceed(response);
                            NotifySuccess(SMNotificationMessages.SuccessEditShareLinks, "Edit Share Links", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                        }
                        else
                        {
                            NotifyError(null, SMNotificationMessages.ErrorEditShareLinks, "Edit Share Links", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // Cancellation is reported to the user and logged rather than treated as an
                    // error.
                    OperationCancelled();
                    NotifyOperationCancelledMsg("Edit Share Links");
                    MigrationConfig.Logger.LogException(ex);
                }
                catch (Exception ex)
                {
                    NotifyError(ex);
                }
                finally
                {
                    await UpdateReport();
                    ShowNotification();
                    IsLoading = false;
                }
            }
        }
    }
}
