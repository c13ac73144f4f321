/*
 * Backs the list copy options dialog for both pre- and post-migration checks. The constructor
 * picks the texts for the action type and subscribes to the event aggregator. It also fills a
 * PreCheckConfiguration with a set of checks switched on, which the view then edits through the
 * bound properties. Copy checks the list title, the URL name and the list URL against the
 * web-dependency location and the web/list mode, then hands the verdict to ProceedCopy.
 * ProceedCopy either finishes the configuration and passes a PreCheckListCopyOptionsMessage to the
 * inherited Proceed, or shows the title and URL error markers; exceptions from either step are
 * published and logged.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ListCopyOptionsDialog
{
    /// <summary>
    /// Interaction logic for ListCopyOptionsDialogViewModel
    /// </summary>
    public class ListCopyOptionsDialogViewModel : DialogBase
    {
        #region Private members
        /// <summary>
        /// Set once by the constructor and forwarded unchanged in the outgoing message.
        /// </summary>
        private ListCopyOptionsFor _listCopyOptionsFor { get; set; }
        private PreCheckConfiguration preCheckConfiguration;
        /// <summary>
        /// Both error markers start Collapsed and are switched on by Copy or ProceedCopy when a
        /// required field is empty.
        /// </summary>
        private Visibility titleErrorVisibility;
        private Visibility urlNameErrorVisibility;
        private bool isMultipleList;
        private bool isMultipleWeb;
        private bool isListCopy;
        private bool isWeb;
        private string targetUrl;
        private List<string> parentWebUrls;
        private Visibility webHeaderVisibility;
        /// <summary>
        /// Copy reads ListHeaderVisibility; the constructor never sets it, so it holds Visibility's
        /// zero value, Visible, until something assigns it.
        /// </summary>
        private Visibility listHeaderVisibility;
        private string migrationTitle;
        private string popupTitle;
        private string migrationTitleToolTip;
        private string objectHeaderName;
        private bool isPostCheckMigration;
        private Visibility dependenciesVisibility;
        private SilentModeActionBehaviour silentModeActionBehaviour;
        private string listContentText;

        #endregion

        #region Public properties
        /// <summary>
        /// This setter notifies only when the whole configuration object is replaced, not when its
        /// members are edited through bindings.
        /// </summary>
        public PreCheckConfiguration PreCheckConfiguration
        {
            get { return this.preCheckConfiguration; }
            set
            {
                this.preCheckConfiguration = value;
                NotifyOfPropertyChange(() => this.PreCheckConfiguration);
            }
        }
        public Visibility TitleErrorVisibility
        {
            get { return this.titleErrorVisibility; }
            set { titleErrorVisibility = value; NotifyOfPropertyChange(() => TitleErrorVisibility); }
        }
        public Visibility UrlNameErrorVisibility
        {
            get { return this.urlNameErrorVisibility; }
            set { urlNameErrorVisibility = value; NotifyOfPropertyChange(() => UrlNameErrorVisibility); }
        }
        public bool IsMultipleList
        {
            get { return this.isMultipleList; }
            set
            {
                this.isMultipleList = value;
                NotifyOfPropertyChange(() => IsMultipleList);
            }
        }
        public bool IsMultipleWeb
        {
            // With a private getter, bindings and other classes can only write this flag; Copy
            // reads it to let an empty list title pass.
            private get { return this.isMultipleWeb; }
            set
            {
                this.isMultipleWeb = value;
                NotifyOfPropertyChange(() => IsMultipleWeb);
            }
        }


        public bool IsListCopy
        {
            get { return this.isListCopy; }
            set
            {
                this.isListCopy = value;
                NotifyOfPropertyChange(() => IsListCopy);
            }
        }

        public bool IsWeb
        {
            get { return this.isWeb; }
            set
            {
                // ListContentText follows this flag: "List / Library" for a web copy, "List /
                // Library content" otherwise. The constructor never sets IsWeb, so ListContentText
                // stays null until IsWeb is assigned.
                ListContentText = value ? "List / Library" : "List / Library content";
                this.isWeb = value;
                NotifyOfPropertyChange(() => IsWeb);
            }
        }

        public string TargetUrl
        {
            get { return this.targetUrl; }
            set
            {
                this.targetUrl = value;
                NotifyOfPropertyChange(() => this.TargetUrl);
            }
        }
        /// <summary>
        /// When the dependency location is ParentSite, ProceedCopy takes the first entry of this
        /// list as the custom location URL.
        /// </summary>
        public List<string> ParentWebUrls
        {
            get { return this.parentWebUrls; }
            set
            {
                this.parentWebUrls = value;
                NotifyOfPropertyChange(() => this.ParentWebUrls);
            }
        }

        public Visibility WebHeaderVisibillity
        {
            get { return this.webHeaderVisibility; }
            set
            {
                this.webHeaderVisibility = value;
                NotifyOfPropertyChange(() => this.WebHeaderVisibillity);
            }
        }

        public Visibility ListHeaderVisibility
        {
            get { return this.listHeaderVisibility; }
            set
            {
                this.listHeaderVisibility = value;
                NotifyOfPropertyChange(() => this.ListHeaderVisibility);
            }
        }
        public string MigrationTitle
        {
            get { return this.migrationTitle; }
            set
            {
                this.migrationTitle = value;
                NotifyOfPropertyChange(() => MigrationTitle);
            }
        }

        public string PopupTitle
        {
            get { return this.popupTitle; }
            set
            {
                this.popupTitle = value;
                NotifyOfPropertyChange(() => PopupTitle);
            }
        }
        public string MigrationTitleToolTip
        {
            get { return this.migrationTitleToolTip; }
            set
            {
                this.migrationTitleToolTip = value;
                NotifyOfPropertyChange(() => MigrationTitleToolTip);
            }
        }
        public string ObjectHeaderName
        {
            get => this.objectHeaderName;
            set
            {
                this.objectHeaderName = value;
                NotifyOfPropertyChange(() => ObjectHeaderName);
            }
        }

        /// <summary>
        /// True only when the constructor received an action type other than PreMigrationCheck.
        /// </summary>
        public bool IsPostCheckMigration
        {
            get => this.isPostCheckMigration;
            set
            {
                this.isPostCheckMigration = value;
                NotifyOfPropertyChange(() => IsPostCheckMigration);
            }
        }

        public Visibility DependenciesVisibility
        {
            get => this.dependenciesVisibility;
            set
            {
                this.dependenciesVisibility = value;
                NotifyOfPropertyChange(() => DependenciesVisibility);
            }
        }

        public SilentModeActionBehaviour SilentModeActionBehaviour
        {
            get => this.silentModeActionBehaviour;
            set
            {
                this.silentModeActionBehaviour = value;
                NotifyOfPropertyChange(() => SilentModeActionBehaviour);
            }
        }
        public string ListContentText
        {
            get { return this.listContentText; }
            set
            {
                this.listContentText = value;
                NotifyOfPropertyChange(() => ListContentText);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// optionsFor is forwarded in the message. parentId becomes ParentViewModelId, which tags
        /// both the outgoing message and published exceptions. actionType only chooses the texts
        /// and the post-check settings.
        /// </summary>
        public ListCopyOptionsDialogViewModel(IEventAggregator eventAggregator, ListCopyOptionsFor optionsFor, Guid parentId, ActionType actionType)
        {
            this._listCopyOptionsFor = optionsFor;
            this.EventAggregator = eventAggregator;
            this.EventAggregator.Subscribe(this);
            this.UrlNameErrorVisibility = Visibility.Collapsed;
            this.TitleErrorVisibility = Visibility.Collapsed;
            // Only PreMigrationCheck gets the pre-migration texts. Every other ActionType value
            // falls to the post-migration branch, which also sets IsPostCheckMigration and
            // collapses the dependencies section.
            if (actionType == ActionType.PreMigrationCheck)
            {
               MigrationTitle = "Consider the following objects in pre-migration check";
               PopupTitle = "Pre Migration copy options";
               MigrationTitleToolTip = "Pre-migration checks will be performed on the following enabled items. You can choose to skip pre-migration check on any item by disabling it.";
                ObjectHeaderName = "Choose how to migrate the selected web";
            }
            else
            {
                MigrationTitle = "Consider the following objects in post-migration check";
                PopupTitle = "Post Migration copy options";
                MigrationTitleToolTip = "Post-migration checks will be performed on the following enabled items. You can choose to skip post-migration check on any item by disabling it.";
                IsPostCheckMigration = true;
                // In the pre-migration branch DependenciesVisibility is never assigned and keeps
                // Visibility's zero value, Visible.
                DependenciesVisibility = Visibility.Collapsed;
                ObjectHeaderName = "Provide option to run post-migration";
            }

            this.ParentViewModelId = parentId;
            // The defaults copy dependencies to Root within the existing web (ExiistingWeb).
            // CustomLocationUrl starts empty, and ProceedCopy overwrites it only for CustomLocaton
            // or ParentSite.
            this.PreCheckConfiguration = new PreCheckConfiguration
            {
                IsListContent = true,
                IsUniquePermissions = true,
                IsSubsites = true,
                CheckExistance = true,
                CheckItemLvlPermissions = true,
                CheckUnsavedData = true,
                IsListColumns = true,
                IsContenTypes = true,
                IsSiteColumns = true,
                IsSiteConentTypes = true,
                CheckWebFeatures = true,
                CheckItemMetadata = true,
                IsItemVersionsEnabled = true,
                IsViewsEnabled = true,
                IsListSettingEnabled = true,
                DependencyCopyLocation = DependencyCopyLocation.Root,
                WebDependencyLocation = DependencyWebCopyLocation.ExiistingWeb,
                CustomLocationUrl = string.Empty
            };
            // ProceedCopy assigns this behaviour object, as edited in the view, to the
            // configuration before sending.
            this.SilentModeActionBehaviour = new SilentModeActionBehaviour();
            ParentWebUrls = new List<string>();
            IsMultipleList = false;
            IsListCopy = true;
            // AskEveryItem is removed from the inherited ItemExistsCopyBehaviours collection, so
            // it is not among the behaviours listed here.
            this.ItemExistsCopyBehaviours.Remove(ItemExistsCopyBehaviour.AskEveryItem);
            IsMultipleWeb = false;
            TargetUrl = string.Empty;
        }
        #endregion

        #region Commands

        public void Copy()
        {
            try
            {
                // canProceed stays false unless one of the cases below raises it. Example: with
                // ExiistingWeb, title "Docs", IsWeb false, IsListCopy true and a non-empty
                // ListUrl, it becomes true. The same input with an empty ListUrl leaves it false,
                // and ProceedCopy then shows the URL marker.
                var canProceed = false;
                // With the existing web as dependency location, a list title is required unless
                // several lists or webs are being copied.
                if (this.PreCheckConfiguration.WebDependencyLocation == DependencyWebCopyLocation.ExiistingWeb)
                {
                    if (!string.IsNullOrEmpty(this.PreCheckConfiguration.ListTitle))
                    {
                        // For a web copy, a non-empty URL name is trimmed before sending, and only
                        // this path trims it; a name of only spaces passes the check and becomes
                        // empty. Otherwise, when a web copy lacks a URL name or the list header is
                        // Visible, the URL marker is set right here. It is Collapsed again if a
                        // name is present.
                        if (this.IsWeb && !string.IsNullOrEmpty(this.PreCheckConfiguration.SourceWebUrlName))
                        {
                            this.PreCheckConfiguration.SourceWebUrlName = this.PreCheckConfiguration.SourceWebUrlName.Trim();
                            canProceed = true;
                        }
                        else if (
                            (string.IsNullOrEmpty(this.PreCheckConfiguration.SourceWebUrlName) && this.IsWeb) ||
                            this.ListHeaderVisibility == Visibility.Visible)
                            this.UrlNameErrorVisibility = String.IsNullOrEmpty(this.PreCheckConfiguration.SourceWebUrlName) ? Visibility.Visible : Visibility.Collapsed;
                        // This is checked separately from the web branch above: a list copy
                        // (IsListCopy true, IsWeb false) passes on a non-empty ListUrl alone, even
                        // if the web branch set a marker.
                        if (this.IsListCopy && !this.IsWeb
                              && !string.IsNullOrEmpty(this.PreCheckConfiguration.ListUrl))
                            canProceed = true;
                    }
                    else
                    {
                        // With no list title, only a multiple-list or multiple-web selection lets
                        // the copy go on.
                        if (this.IsMultipleList || this.IsMultipleWeb)
                            canProceed = true;
                    }
                }
                else
                {
                    // For any other web-dependency location no field is required. For a web copy,
                    // the URL name and list title are cleared first, so they are sent empty.
                    if (IsWeb) 
                        this.PreCheckConfiguration.SourceWebUrlName = this.PreCheckConfiguration.ListTitle = string.Empty;
                    canProceed = true;
                }
                this.ProceedCopy(canProceed);
            }
            catch (Exception ex)
            {
                // Errors from validation or from ProceedCopy, such as an empty ParentWebUrls with
                // ParentSite, are published on the UI thread tagged with the parent id. They are
                // then logged through MigrationConfig.Logger.
                this.EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = ParentViewModelId, Exception = ex, ExceptionMsg = ex.Message });
                this.MigrationConfig.Logger.LogException(ex);
            }

        }
        #endregion
        #region Normal Methods
        private void ProceedCopy(bool canProceed = true)
        {
            if (canProceed)
            {
                // A web copy keeps its own CheckExistance setting. A list copy makes the existence
                // check follow IsListContent, so turning list content off turns it off too.
                this.PreCheckConfiguration.CheckExistance = this.IsWeb ? this.PreCheckConfiguration.CheckExistance : this.PreCheckConfiguration.IsListContent;
                // Root leaves CustomLocationUrl as it is (empty by default), and CustomLocaton
                // takes the typed TargetUrl. ParentSite takes the first parent web URL; if the
                // list is empty, an ArgumentOutOfRangeException reaches Copy's handler.
                if (this.PreCheckConfiguration.DependencyCopyLocation == DependencyCopyLocation.CustomLocaton)
                {
                    this.PreCheckConfiguration.CustomLocationUrl = this.TargetUrl;
                }
                else if (this.PreCheckConfiguration.DependencyCopyLocation == DependencyCopyLocation.ParentSite)
                {
                    this.PreCheckConfiguration.CustomLocationUrl = this.ParentWebUrls[0];
                }
                // The chosen behaviour travels inside the configuration, not as a field of its own
                // on the message.
                this.PreCheckConfiguration.SilentModeActionBehaviour = this.SilentModeActionBehaviour;
                // ViewModelId is the parent id given to the constructor, the same id used when
                // exceptions are published.
                var _event = new PreCheckListCopyOptionsMessage
                {
                    ViewModelId = this.ParentViewModelId,
                    ListCopyOptionsFor = this._listCopyOptionsFor,
                    PreCheckConfiguration = this.PreCheckConfiguration
                };

                Proceed(_event);
            }

            else
            {
                // On failure both markers are recomputed, so a field filled in since the last
                // attempt has its marker hidden again. With IsWeb the URL marker follows
                // SourceWebUrlName, otherwise ListUrl; the title marker follows ListTitle.
                // Example: a list copy titled "Docs" with no ListUrl shows only the URL marker.
                this.UrlNameErrorVisibility =
                         (this.IsWeb
                        ? string.IsNullOrEmpty(this.PreCheckConfiguration.SourceWebUrlName)
                        : string.IsNullOrEmpty(this.PreCheckConfiguration.ListUrl)) ? Visibility.Visible : Visibility.Collapsed;
                this.TitleErrorVisibility =
                    (string.IsNullOrEmpty(this.PreCheckConfiguration.ListTitle)
                        ? Visibility.Visible
                        : Visibility.Collapsed);

            }
        }

        #endregion
    }

}
