/*
 * Collects the options for copying a list or site, starting from a fully populated default
 * ListCopyOption that the dialog's bindings then edit. Copy checks the title and URL name against
 * the current mode (list copy, single web, multiple lists or webs), sets the two error flags, and
 * hands the options on through ProceedCopy when they are complete. ProceedCopy packs the
 * silent-mode behaviour and the options into an SKMigrationTemplate and passes it to Proceed
 * tagged with the parent view model's id. Any exception in Copy is logged and published to that
 * parent through the event aggregator instead of being thrown.
 */
namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AlfrescoCopyOptionsDialog
{
    using Caliburn.Micro;
    using Newtonsoft.Json;
    using Cyrenex.SPMigrator.Helper.ConfigPackage;
    using Cyrenex.SPMigrator.Helper.Migration;
    using Cyrenex.SPMigrator.Services.Factory;
    using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.SKModels.MessageType;
    using Cyrenex.SPMigrator.SKModels.SharePoint;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Cyrenex.SPMigrator.WPF.App.Messages;

    /// <summary>
    /// AlfrescoCopyOptionsDialogViewModel.
    /// </summary>
    public class AlfrescoCopyOptionsDialogViewModel : DialogBase
    {
        private ListCopyOption listCopyOption;
        private SilentModeActionBehaviour silentModeActionBehaviour;
        private bool isMultipleList;
        private bool isMultipleWeb;
        private bool isListCopy;
        private bool isWeb;
        private Visibility webHeaderVisibility;
        private Visibility odbWebHeaderVisibility;
        /// <summary>
        /// Fields without an initialiser start at the enum's default value, which is
        /// Visibility.Visible. ListHeaderVisibility therefore counts as visible in Copy until
        /// something sets it.
        /// </summary>
        private Visibility listHeaderVisibility;
        private Visibility titleErrorVisibility;
        private Visibility urlNameErrorVisibilityForODB;
        private Visibility urlNameErrorVisibility;
        private bool isContentMigration;
        private bool isLimitEnabled;
        private bool canPreserveVersionNumbers;
        private string versions;
        /// <summary>
        /// This one is set to Collapsed explicitly because it would otherwise start as Visible like
        /// the other Visibility fields.
        /// </summary>
        private Visibility isSiteContentTab = Visibility.Collapsed;

        #region Properties
        /// <summary>
        /// Holds every copy setting the dialog edits. ProceedCopy reads it when it builds the
        /// migration template, so whatever it holds at that moment is what gets sent.
        /// </summary>
        public ListCopyOption ListCopyOption
        {
            get
            {
                return this.listCopyOption;
            }

            set
            {
                this.listCopyOption = value;
                this.NotifyOfPropertyChange(() => this.ListCopyOption);
            }
        }

        public SilentModeActionBehaviour SilentModeActionBehaviour
        {
            get
            {
                return this.silentModeActionBehaviour;
            }

            set
            {
                this.silentModeActionBehaviour = value;
                this.NotifyOfPropertyChange(() => this.SilentModeActionBehaviour);
            }
        }

        public bool IsMultipleList
        {
            get
            {
                return this.isMultipleList;
            }

            set
            {
                this.isMultipleList = value;
                this.NotifyOfPropertyChange(() => this.IsMultipleList);
            }
        }

        public bool IsMultipleWeb
        {
            get
            {
                return this.isMultipleWeb;
            }

            set
            {
                this.isMultipleWeb = value;
                this.NotifyOfPropertyChange(() => this.IsMultipleWeb);
            }
        }

        public bool IsListCopy
        {
            get
            {
                return this.isListCopy;
            }

            set
            {
                this.isListCopy = value;
                this.NotifyOfPropertyChange(() => this.IsListCopy);
            }
        }

        public bool IsWeb
        {
            get
            {
                return this.isWeb;
            }

            set
            {
                this.isWeb = value;
                this.NotifyOfPropertyChange(() => this.IsWeb);
            }
        }

        public Visibility WebHeaderVisibillity
        {
            get
            {
                return this.webHeaderVisibility;
            }

            set
            {
                this.webHeaderVisibility = value;
                this.NotifyOfPropertyChange(() => this.WebHeaderVisibillity);
            }
        }

        public Visibility ODBWebHeaderVisibility
        {
            get
            {
                return this.odbWebHeaderVisibility;
            }

            set
            {
                this.odbWebHeaderVisibility = value;
                this.NotifyOfPropertyChange(() => this.ODBWebHeaderVisibility);
            }
        }

        public Visibility ListHeaderVisibility
        {
            get
            {
                return this.listHeaderVisibility;
            }

            set
            {
                this.listHeaderVisibility = value;
                this.NotifyOfPropertyChange(() => this.ListHeaderVisibility);
            }
        }

        public Visibility TitleErrorVisibility
        {
            get
            {
                return this.titleErrorVisibility;
            }

            set
            {
                this.titleErrorVisibility = value;
                this.NotifyOfPropertyChange(() => this.TitleErrorVisibility);
            }
        }

        public Visibility UrlNameErrorVisibilityForODB
        {
            get
            {
                return this.urlNameErrorVisibilityForODB;
            }

            set
            {
                this.urlNameErrorVisibilityForODB = value;
                this.NotifyOfPropertyChange(() => this.UrlNameErrorVisibilityForODB);
            }
        }

        /// <summary>
        /// A plain auto-property, so changing it raises no property-changed notification to the
        /// view.
        /// </summary>
        public bool IsSiteContent
        {
            get;
            set;
        }

        public Visibility IsSiteContentTab
        {
            get
            {
                return this.isSiteContentTab;
            }
            set
            {
                this.isSiteContentTab = value;
                this.NotifyOfPropertyChange(() => this.IsSiteContentTab);
            }
        }

        /// <summary>
        /// Set only in ProceedCopy, and replaced with a new template on every successful proceed.
        /// </summary>
        private SKMigrationTemplate MigrationTemplate
        {
            get;
            set;
        }

        public Visibility UrlNameErrorVisibility
        {
            get
            {
                return this.urlNameErrorVisibility;
            }

            set
            {
                this.urlNameErrorVisibility = value;
                this.NotifyOfPropertyChange(() => this.UrlNameErrorVisibility);
            }
        }

        public bool IsContentMigration
        {
            get
            {
                return this.isContentMigration;
            }

            set
            {
                this.isContentMigration = value;
                this.NotifyOfPropertyChange(() => this.IsContentMigration);
            }
        }

        public bool IsLimitEnabled
        {
            get
            {
                return this.isLimitEnabled;
            }

            set
            {
                this.isLimitEnabled = value;
                // Turning the limit on sets the version count to "1" and turning it off sets it to
                // "0". It also re-enables preserving version numbers either way, and these
                // notifications go out before the one for IsLimitEnabled.
                this.Versions = value == true ? "1" : "0";
                this.CanPreserveVersionNumbers = true;
                this.NotifyOfPropertyChange(() => this.IsLimitEnabled);
            }
        }

        public bool CanPreserveVersionNumbers
        {
            get
            {
                return this.canPreserveVersionNumbers;
            }

            set
            {
                this.canPreserveVersionNumbers = value;
                this.NotifyOfPropertyChange(() => this.CanPreserveVersionNumbers);
            }
        }

        /// <summary>
        /// Kept as text and converted to a number only in PrepareAndGetContentTemplateMessage,
        /// where null or empty counts as zero.
        /// </summary>
        public string Versions
        {
            get
            {
                return this.versions;
            }

            set
            {
                this.versions = value;
                this.NotifyOfPropertyChange(() => this.Versions);
            }
        }

        /// <summary>
        /// Has no change notification and is only read when the content-migration message is built.
        /// </summary>
        public List<SKFieldMappingInfo> ColumnMappings
        {
            get; set;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// parentId marks every message this dialog sends, so the receiver can tell which parent
        /// view model it belongs to.
        /// </summary>
        public AlfrescoCopyOptionsDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Guid parentId, MigrationConfigPackage migrationConfig, bool isContentMigration)
        {
            this.MigrationBaseFactory = migrationBaseFactory;
            this.MigrationConfig = migrationConfig;
            this.EventAggregator = eventAggregator;
            // Registers this instance as a handler on the shared aggregator, the same one used to
            // publish exceptions in Copy.
            this.EventAggregator.Subscribe(this);
            this.IsContentMigration = isContentMigration;
            this.ParentViewModelId = parentId;

            // The chained assignment clears both validation messages, so the dialog opens without
            // showing any errors.
            this.UrlNameErrorVisibility = this.TitleErrorVisibility = Visibility.Collapsed;
            // Starts in subsite mode with an empty title, which means Copy reports a missing title
            // until the user enters one. Both filter dates are taken from the clock when the
            // dialog is constructed.
            this.ListCopyOption = new ListCopyOption() { Title = string.Empty, IsSingleList = false, IsListContent = true, IsLimitEnabled = false, Versions = 0
                ,IsWorkflow = false, IsCustomPermissions = true, CanCopyViews = true, CanCopyForms = true, CanCopyColumnsAndContentTypes = true, CanMigrateListAndLibraries = true
                ,IsActivateFeature = true, IsSiteNavigationAndQuickLaunch = true, IsSubsites = true, IsWebParts = true, DependencyCopyLocation = DependencyCopyLocation.SharePointSite
                , WebDependencyLocation = DependencyWebCopyLocation.Subsite, CustomLocationUrl = string.Empty, FilterRangeStartDate = DateTime.Now, FilterRangeEndDate = DateTime.Now
                ,CanIncludeMissingFolders = true, CanPreserveVersionNumbers =true};
            this.SilentModeActionBehaviour = new SilentModeActionBehaviour();
            // List copy is the default mode, and single-web and multiple-selection modes start
            // off.
            this.IsListCopy = true;
            this.IsWeb = this.IsMultipleList = this.IsMultipleWeb = false;

            // Swaps UpdateVersion for AppendVersion in the item-exists choices, so AppendVersion
            // ends up last in the collection.
            this.ItemExistsCopyBehaviours.Remove(ItemExistsCopyBehaviour.UpdateVersion);
            this.ItemExistsCopyBehaviours.Add(ItemExistsCopyBehaviour.AppendVersion);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a column-mapping row from a field's display name, internal name, id and type. A
        /// null AllowMultipleValues becomes false through GetValueOrDefault.
        /// </summary>
        public PropertiesColumnMapping CreatePropertyColumn(SKField field, bool forFieleSystem = false)
        {
            var columnMappingInfo = new PropertiesColumnMapping()
            {
                Name = field.DisplayName,
                InternalName = field.InternalName,
                Id = field.Id,
                Type = field.FieldTypeAsString,
                IsMulti = field.AllowMultipleValues.GetValueOrDefault(),
                IsUnique = field.EnforceUniqueValues,
                SourceField = field,
                MappedColumns = new BindableCollection<string>()
            };

            // Outside file-system mode the mapped columns begin with one null entry; for
            // file-system mapping the list starts empty.
            if (!forFieleSystem) columnMappingInfo.MappedColumns.Add(null);
            columnMappingInfo.MappedFields = new List<SKField>();
            return columnMappingInfo;
        }

        /// <summary>
        /// Copy
        /// </summary>
        public void Copy()
        {
            try
            {
                // In subsite mode a title is required for single-item copies. When the title is
                // empty, only multiple-list or multiple-web selections may proceed.
                if (this.ListCopyOption.WebDependencyLocation == DependencyWebCopyLocation.Subsite)
                {
                    if (!string.IsNullOrEmpty(this.ListCopyOption.Title))
                    {
                        // For a single web, the URL name is trimmed before proceeding. If that
                        // fails, the else-if sets the URL-name error when a web is selected
                        // without a name, or whenever the list header counts as visible.
                        if (this.IsWeb && !string.IsNullOrEmpty(this.ListCopyOption.SourceWebUrlName))
                        {
                            this.ListCopyOption.SourceWebUrlName = this.ListCopyOption.SourceWebUrlName.Trim();
                            this.ProceedCopy();
                        }
                        else if (!(!string.IsNullOrEmpty(this.ListCopyOption.SourceWebUrlName) || !this.IsWeb) || this.ListHeaderVisibility == Visibility.Visible)
                            this.UrlNameErrorVisibility = string.IsNullOrEmpty(this.ListCopyOption.SourceWebUrlName) ? Visibility.Visible : Visibility.Collapsed;

                        // The list-copy case proceeds on a non-empty list URL. For example, Title
                        // "Docs", IsWeb false, IsListCopy true and ListUrl "x" skip the web branch
                        // (with the header collapsed) and proceed here.
                        if (this.IsListCopy && !this.IsWeb && !string.IsNullOrEmpty(this.ListCopyOption.ListUrl))
                            this.ProceedCopy();
                    }
                    else
                    {
                        if (this.IsMultipleList || this.IsMultipleWeb)
                            this.ProceedCopy();
                    }
                }
                else
                {
                    // Outside subsite mode no validation is done, and a web copy clears its URL
                    // name and title before proceeding.
                    if (IsWeb)
                    {
                        ListCopyOption.SourceWebUrlName = ListCopyOption.Title = string.Empty;
                    }
                    this.ProceedCopy();
                }

                // Both error flags are recomputed from the current values after every branch. The
                // URL error checks SourceWebUrlName in web mode and ListUrl otherwise.
                this.UrlNameErrorVisibility = this.IsWeb ? string.IsNullOrEmpty(this.ListCopyOption.SourceWebUrlName) ? Visibility.Visible : Visibility.Collapsed
                    : string.IsNullOrEmpty(this.ListCopyOption.ListUrl) ? Visibility.Visible : Visibility.Collapsed;

                this.TitleErrorVisibility = string.IsNullOrEmpty(this.ListCopyOption.Title) ? Visibility.Visible : Visibility.Collapsed;
            }
            catch(Exception ex)
            {
                // The failure is both logged and published to the parent view model, so it is
                // never rethrown to the caller.
                this.MigrationConfig.Logger.LogException(ex, string.Empty);
                this.EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = this.ParentViewModelId, Exception = ex, ExceptionMsg = ex.Message });
            }
        }        
        
        public void ProceedCopy()
        {
            // The subsite flag is derived from the dependency location just before the template is
            // built, so it always matches the current selection.
            this.ListCopyOption.IsCopyAsSubsite = this.ListCopyOption.WebDependencyLocation == DependencyWebCopyLocation.Subsite;
            MigrationTemplate = new SKMigrationTemplate(this.SilentModeActionBehaviour, this.ListCopyOption);

            var message = new ListCopyOptionsResultMessage
            {
                ViewModelId = this.ParentViewModelId,
                SKMigrationTemplate = MigrationTemplate
            };
            // The result message carries the parent id and the new template.
            this.Proceed(message);
        }

        private ContentMigrationTemplateMessage PrepareAndGetContentTemplateMessage()
        {
            var message = new ContentMigrationTemplateMessage
            {
                ViewModelId = this.ParentViewModelId,
                ColumnMappings = this.ColumnMappings,
                SilentModeActionBehaviour = this.SilentModeActionBehaviour,
                IsLimitEnabled = this.IsLimitEnabled,
                CanPreserveVersionNumbers = this.CanPreserveVersionNumbers
            };

            try
            {
                // Null or empty becomes "0". Text such as "abc" makes Convert.ToInt32 throw a
                // format error, and "99999999999" throws an overflow error; both land in the catch
                // below.
                message.Versions = Convert.ToInt32(string.IsNullOrEmpty(Versions) ? "0" : Versions);
            }
            catch (Exception e)
            {
                // After a failed conversion both the bound text and the message fall back to zero,
                // so the view shows the value that is actually sent.
                this.MigrationConfig.Logger.LogException(e, string.Empty);
                this.Versions = "0";
                message.Versions = 0;
            }

            return message;
        }
        #endregion
    }
}
