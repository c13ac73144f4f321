/*
 * View model for picking taxonomy keywords by typing. Each change to SearchText restarts a 600 ms
 * timer, and only when typing pauses does the timer fire a lookup of enterprise keywords for the
 * connection's site. Results already in SelectedKeywords are dropped, and a "Create New"
 * placeholder is appended when no existing keyword matches the text exactly. Choosing an entry
 * through SelectedKeyword appends it to SelectedKeywords, turning the placeholder into a new
 * keyword named after the search text. The lookup runs as async void and reports failures only
 * through the configured logger.
 */
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Caliburn.Micro;
using System.Windows.Controls;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.Services.Factory;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    public class EnterprisePicker : BasePicker
    {
        private BindableCollection<SKTaxKeyword> enterpriseKeywords;

        private string searchText;

        private SKTaxKeyword selectedKeyword;

        private BindableCollection<SKTaxKeyword> selectedKeywords;

        private string _siteUrl;

        /// <summary>
        /// Sentinel Id marking the placeholder entry; together with the Value "Create New" it is
        /// how the setter and AddItem tell the placeholder apart from a real keyword.
        /// </summary>
        private const string createNewId = "e0b3cfe9-1206-4c07-b873-ea0f81e07f65";

        /// <summary>
        /// Guards the one-time subscription to the timer's Elapsed event, so repeated text changes
        /// do not attach extra handlers and start several searches per tick.
        /// </summary>
        private bool isFirstTimeSearched;

        private Timer delayTimer;

        public BindableCollection<SKTaxKeyword> EnterpriseKeywords
        {
            get
            {
                return enterpriseKeywords;
            }
            set
            {
                enterpriseKeywords = value;
                NotifyOfPropertyChange(() => EnterpriseKeywords);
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

        public SKTaxKeyword SelectedKeyword
        {
            get
            {
                // Returns the most recently added selection when any exist, and falls back to the
                // last non-null value assigned only while the list is empty.
                return (SelectedKeywords != null && SelectedKeywords.Count > 0) ? SelectedKeywords.LastOrDefault() : selectedKeyword;
            }
            set
            {
                if (value != null) selectedKeyword = value;
                // A keyword counts as already selected when its Value matches case-insensitively
                // and the stored entry has no Id or the same Id; for example, a stored "Finance"
                // with a null Id blocks any later "finance", whatever its Id.
                if (value != null && SelectedKeywords.FirstOrDefault(key => key.Value.Equals(value.Value, StringComparison.InvariantCultureIgnoreCase) && (string.IsNullOrEmpty(key.Id) || key.Id == value.Id)) == null)
                {
                    // The placeholder object itself is rewritten: with search text "Budget" it
                    // becomes Value "Budget", Id null, and that same instance is what gets added.
                    if (value.Value == "Create New" && value.Id == createNewId)
                    {
                        value.Value = this.SearchText;
                        value.Id = null;
                        selectedKeyword = value;
                    }
                    SelectedKeywords.Add(value);
                }
                // Assigning null changes nothing and raises no notification.
                if (value != null) NotifyOfPropertyChange(() => SelectedKeyword);
            }
        }

        public BindableCollection<SKTaxKeyword> SelectedKeywords
        {
            get
            {
                return selectedKeywords;
            }
            set
            {
                selectedKeywords = value;
                NotifyOfPropertyChange(() => SelectedKeywords);
            }
        }

        /// <summary>
        /// Creates the data provider; GetPricipal makes one provider per search and disposes it
        /// when that search ends.
        /// </summary>
        private Func<Connection, string, IMigrationBaseFactory, ISPDataProvider> SPDataFactory = (a, siteurl, b) => { return new Cyrenex.SPMigrator.Services.SharePoint.SPDataProvider(a, siteurl, b); };


        public EnterprisePicker(IMigrationBaseFactory migrationBaseFactory, Connection connection, string siteUrl, bool isMulti = true)
        {
            delayTimer = new Timer(600);
            MigrationBaseFactory = migrationBaseFactory;
            Connection = connection;
            _siteUrl = siteUrl;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            IsMulti = isMulti;
            HasItems = true;
            EnterpriseKeywords = new BindableCollection<SKTaxKeyword>();
            SelectedKeywords = new BindableCollection<SKTaxKeyword>();
        }

        /// <summary>
        /// Unlike the SelectedKeyword setter, this adds a fresh keyword holding the search text in
        /// place of the placeholder, leaves the placeholder untouched and does no duplicate check.
        /// </summary>
        private void AddItem(SKTaxKeyword keyWord)
        {
            if (keyWord != null)
            {
                SelectedKeywords.Add(keyWord.Value == "Create New" && keyWord.Id == createNewId ? new SKTaxKeyword() { Value = this.SearchText } : keyWord);
            }
        }

        /// <summary>
        /// Debounces typing: the first call starts the countdown, and a call while it is still
        /// running stops and restarts it, so the search fires 600 ms after the last keystroke.
        /// Setting AutoReset to false makes the restarted timer fire once.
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

        /// <summary>
        /// Raised on a thread-pool thread because no SynchronizingObject is set; disabling first
        /// keeps the timer from firing again before the next text change.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            delayTimer.Enabled = false;
            GetPricipal();
        }

        public async void GetPricipal()
        {
            try
            {
                if (this.SearchText != null && this.SearchText.Trim().Length > 0)
                {
                    IsFetchingData = true;
                    using (ISPDataProvider spDataProvider = this.SPDataFactory(this.Connection, this.Connection.SiteUrl, this.MigrationBaseFactory))
                    {
                        List<SKTaxKeyword> keyWords = await spDataProvider.GetEnterPriseKeywords(searchText, spDataProvider.GetTermStore(), this.Connection.SiteUrl);
                        // Drops results whose Id equals that of any selected keyword, so chosen
                        // keywords are not offered twice.
                        if(keyWords != null) keyWords = keyWords.Where(s => !SelectedKeywords.Any(item => item.Id == s.Id)).ToList();
                        EnterpriseKeywords = keyWords != null ? new BindableCollection<SKTaxKeyword>(keyWords) : new BindableCollection<SKTaxKeyword>();
                        // Looks for an exact case-insensitive match first among the fresh results,
                        // then among the selections. The "Create New" placeholder is added when
                        // neither holds one, or when the match found is not flagged IsKeyword.
                        SKTaxKeyword keyWord = this.EnterpriseKeywords.FirstOrDefault(e => e.Value.ToLower().Equals(this.searchText.ToLower(), StringComparison.InvariantCultureIgnoreCase));
                        if (keyWord == null)
                        {
                            keyWord = this.SelectedKeywords.FirstOrDefault(e => e.Value.ToLower().Equals(this.searchText.ToLower(), StringComparison.InvariantCultureIgnoreCase));
                        }
                        if (keyWord == null || !keyWord.IsKeyword || keyWord == null)
                            this.EnterpriseKeywords.Add(new SKTaxKeyword() { Value = "Create New", Id = createNewId });

                        IsDropDownOpen = true;
                    }
                }

                // Only null or empty text closes the list; whitespace-only text neither searches
                // nor changes IsDropDownOpen.
                if (string.IsNullOrEmpty(this.SearchText)) this.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsFetchingData = false;
            }
        }
    }
}
