/*
 * View model for searching for and choosing SharePoint users or groups by typing. Each SearchText
 * change restarts an 800 ms timer, and when typing pauses the timer runs a search across the given
 * site URLs through an IPrincipalHelper resolved from the factory. Results already in
 * SelectedItems are removed before they fill SMPrincipals and the drop-down opens. Assigning
 * SelectedItem either appends to SelectedItems or, when IsMulti is false, replaces the whole list
 * with that single principal. Errors in the async search are logged through the configuration's
 * logger rather than rethrown.
 */
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Caliburn.Micro;
using System.Windows.Controls;
using Cyrenex.SPMigrator.Services.Factory;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    public class PeoplePicker :  BasePicker
    {
        private BindableCollection<SMPrincipal> smPrincipals;

        private string searchText;

        private SMPrincipal selectedItem;

        private BindableCollection<SMPrincipal> selectedItems;

        private List<string> siteUrls;

        private bool isFirstTimeSearched;

        private Timer delayTimer;

        public BindableCollection<SMPrincipal> SMPrincipals
        {
            get
            {
                return smPrincipals;
            }
            set
            {
                smPrincipals = value;
                NotifyOfPropertyChange(() => SMPrincipals);
            }
        }

        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                searchText = value;
                SearchTextChanged();
                NotifyOfPropertyChange(() => SearchText);
            }
        }

        public SMPrincipal SelectedItem
        {
            get
            {
                return (this.SelectedItems != null && this.SelectedItems.Count > 0) ? this.SelectedItems.LastOrDefault() : this.selectedItem;
            }
            set
            {
                if (value != null) this.selectedItem = value;
                // The duplicate test depends on the stored entry's type. An SPUser matches only
                // with the same login (case-insensitive) and the same site collection as judged by
                // SKHelper.IsSameUrl, so one login can be picked once per site collection; other
                // principals match on login alone.
                if (value != null && this.SelectedItems.FirstOrDefault(e => e.PrincipalType == PrincipalType.SPUser ? (e.LoginName.Equals(value.LoginName, StringComparison.InvariantCultureIgnoreCase) && SKHelper.IsSameUrl(e.SiteCollectionUrl, value.SiteCollectionUrl)) : e.LoginName.Equals(value.LoginName, StringComparison.InvariantCultureIgnoreCase)) == null)
                {
                    AddItem(value);
                }
                // Unlike the keyword picker, this raises a notification even when null is
                // assigned.
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }

        public BindableCollection<SMPrincipal> SelectedItems
        {
            get
            {
                return selectedItems;
            }
            set
            {
                selectedItems = value;
                NotifyOfPropertyChange(() => SelectedItems);
            }
        }

        /// <summary>
        /// Passed to each search to restrict which kinds of principal come back; the constructor
        /// defaults it to All.
        /// </summary>
        public PrincipalType PrincipalType { get; set; }

        public bool IncludeSiteUsers { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays false unless a caller sets it before searching.
        /// </summary>
        public bool AllowExternalEmails { get; set; }

        public List<string> SiteUrls
        {
            get
            {
                return siteUrls;
            }
            set
            {
                siteUrls = value;
            }
        }

        public PeoplePicker(IMigrationBaseFactory migrationBaseFactory, Connection connection, List<string> siteUrls, bool isMulti = false, PrincipalType principalType = PrincipalType.All, bool includeSiteUsers = false)
        {
            delayTimer = new Timer(800);
            MigrationBaseFactory = migrationBaseFactory;
            Connection = connection;
            SiteUrls = siteUrls;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            SelectedItems = new BindableCollection<SMPrincipal>();
            IsMulti = isMulti;
            PrincipalType = principalType;
            IncludeSiteUsers = includeSiteUsers;
        }

        /// <summary>
        /// Single-select replaces the collection object instead of clearing it, so bindings receive
        /// a SelectedItems change notification.
        /// </summary>
        private void AddItem(SMPrincipal value)
        {
            if (IsMulti) SelectedItems.Add(value);
            else
            {
                var items = new BindableCollection<SMPrincipal>();
                items.Add(value);
                this.SelectedItems = items;
            }
        }

        /// <summary>
        /// Declared here rather than inherited, so it hides BasePicker.IsDropDownOpen for callers
        /// typed as PeoplePicker. A request to open takes effect only when SearchText is non-empty,
        /// so a search that finishes after the box was cleared leaves the list closed.
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            {
                return isDropDownOpen;
            }
            set
            {
                isDropDownOpen = value && !string.IsNullOrEmpty(SearchText);
                NotifyOfPropertyChange(() => IsDropDownOpen);
            }
        }
        private bool isDropDownOpen;

        /// <summary>
        /// Same debounce as the keyword picker but with an 800 ms delay: a change while the timer
        /// runs restarts the countdown, and the Elapsed handler is subscribed only on the first
        /// call.
        /// </summary>
        public void SearchTextChanged()
        {
            if (!isFirstTimeSearched)
            {
                delayTimer.Elapsed += DelayTimer_Elapsed;
                isFirstTimeSearched = true;
            }
            if (!delayTimer.Enabled)
            {
                delayTimer.Enabled = true;
            }
            else
            {
                delayTimer.AutoReset = false;
                delayTimer.Enabled = false;
                delayTimer.Enabled = true;
            }
        }

        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            delayTimer.Enabled = false;
            GetPricipal();
        }

        public async void GetPricipal()
        {
            try
            {
                delayTimer.Enabled = false;
                // Searching needs at least three non-space characters: "ab" does nothing, while "
                // abc " searches. The list stays closed while the request runs.
                if (SearchText.Trim().Length > 2)
                {
                    IsDropDownOpen = false;
                    IsFetchingData = true;
                    using (var principalHelper = MigrationBaseFactory.GetInstance<IPrincipalHelper>())
                    {
                        List<SMPrincipal> items = await principalHelper.SearchUserOrGroups(SearchText, Connection, SiteUrls,
                            this.PrincipalType, this.AllowExternalEmails, this.IncludeSiteUsers);
                        // Removes principals already selected, using the same per-site rule for
                        // SPUser entries as the setter but with exact string comparison.
                        if(items!=null) 
                            items = items.Where(s => !SelectedItems.Any(item => item.PrincipalType == PrincipalType.SPUser ? (item.SiteCollectionUrl == s.SiteCollectionUrl && item.LoginName == s.LoginName) : item.LoginName == s.LoginName)).ToList();
                        this.SMPrincipals = new BindableCollection<SMPrincipal>(items);
                        IsDropDownOpen = true;
                        // Tells the view whether the open list has anything to show; for example,
                        // it is false when every match was already selected.
                        HasItems = SMPrincipals.Count > 0;
                    }
                }

                if (string.IsNullOrEmpty(this.SearchText)) this.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsFetchingData = false;
            }
        }
    }
}
