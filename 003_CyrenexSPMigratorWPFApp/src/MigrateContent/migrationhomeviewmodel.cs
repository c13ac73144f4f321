/*
 * Turns the package list of a licence into twelve on/off flags that decide which migration tabs
 * the home page may open. On construction it loads the recent sessions and applies the licence
 * already held by MigratorClientContext. Later LicenseModel messages recompute the flags, and
 * ResetPackageMessage clears them. OnActivate fetches the MigrationItemsViewModel, and each
 * AddTabItem method checks its flag before asking that view model to open the matching tab, so
 * activation must come before any of these calls. UpdateRecentSessions messages reload the
 * recent-sessions list.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Subscribes to three message types; each Handle method below updates this home's flags or its
    /// recent-session list.
    /// </summary>
    public class MigrationHomeViewModel : BaseMigrationHomeViewModel,
        IHandle<UpdateRecentSessions>, IHandle<LicenseModel>,IHandle<ResetPackageMessage>
    {
        /// <summary>
        /// Stays null until OnActivate runs, and every AddTabItem method and OpenRecentHistoryItem
        /// dereferences it, so those calls need the home to have been activated first.
        /// </summary>
        private MigrationItemsViewModel _migrationItemsViewModel;

        #region Tab Properties

        public string TabToolTip { get; }

        /// <summary>
        /// Each flag below pairs a backing field with a setter that raises NotifyOfPropertyChange,
        /// so bound buttons update as soon as the licence is applied. In this class the flags are
        /// written only by the two licence-related Handle methods.
        /// </summary>
        private bool isSiteObjectsActive;
        public bool IsSiteObjectsActive
        {
            get { return isSiteObjectsActive; }
            set { isSiteObjectsActive = value; NotifyOfPropertyChange(() => IsSiteObjectsActive); }
        }

        private bool isContentActive;
        public bool IsContentActive
        {
            get { return isContentActive; }
            set { isContentActive = value; NotifyOfPropertyChange(() => IsContentActive); }
        }

        private bool isBulkEditActive;
        public bool IsBulkEditActive
        {
            get { return isBulkEditActive; }
            set { isBulkEditActive = value; NotifyOfPropertyChange(() => IsBulkEditActive); }
        }

        private bool isExportActive;
        public bool IsExportActive
        {
            get { return isExportActive; }
            set { isExportActive = value; NotifyOfPropertyChange(() => IsExportActive); }
        }

        private bool isImportActive;
        public bool IsImportActive
        {
            get { return isImportActive; }
            set { isImportActive = value; NotifyOfPropertyChange(() => IsImportActive); }
        }

        private bool isImportExcelActive;
        public bool IsImportExcelActive
        {
            get { return isImportExcelActive; }
            set { isImportExcelActive = value; NotifyOfPropertyChange(() => IsImportExcelActive); }
        }

        private bool isImportMetaActive;
        public bool IsImportMetaActive
        {
            get { return isImportMetaActive; }
            set { isImportMetaActive = value; NotifyOfPropertyChange(() => IsImportMetaActive); }
        }
        
        private bool isGoogleActive;
        public bool IsGoogleActive
        {
            get { return isGoogleActive; }
            set { isGoogleActive = value; NotifyOfPropertyChange(() => IsGoogleActive); }
        }
        
        private bool isBoxActive;
        public bool IsBoxActive
        {
            get { return isBoxActive; }
            set { isBoxActive = value; NotifyOfPropertyChange(() => IsBoxActive); }
        }

        private bool isDropBoxActive;
        public bool IsDropBoxActive
        {
            get { return isDropBoxActive; }
            set { isDropBoxActive = value; NotifyOfPropertyChange(() => IsDropBoxActive); }
        }

        private bool isOneDriveActive;
        public bool IsOneDriveActive
        {
            get { return isOneDriveActive; }
            set { isOneDriveActive = value; NotifyOfPropertyChange(() => IsOneDriveActive); }
        }
        
        private bool isAlfrescoActive;
        public bool IsAlfrescoActive
        {
            get { return isAlfrescoActive; }
            set { isAlfrescoActive = value; NotifyOfPropertyChange(() => IsAlfrescoActive); }
        }
        
        #endregion

        public MigrationHomeViewModel(IMigrationHistoryManager migrationHistoryManager,
            IEventAggregator eventAggregator): base(migrationHistoryManager,eventAggregator)
        {
            // Loads the recent migration sessions once at construction; UpdateRecentSessions
            // messages repeat the same call later.
            ShowRecentMigrationSessions(false);
            // The licence is published at start, before this home exists: take the stored one.
            Handle(MigratorClientContext.Current.LicenseInfo);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Resolved here, not in the constructor, because MigrationItemsViewModel's own
            // constructor asks for this home; fetching it here avoids the two constructors
            // resolving each other.
            _migrationItemsViewModel = this.GetInstance<MigrationItemsViewModel>();
        }
        
        #region Functions

        public void AddTabItem()
        {
            // The call is silently skipped when the licence lacks the Site Objects package; the
            // same check-then-open pattern repeats in the methods below, each method checking its
            // own flag.
            if(IsSiteObjectsActive)
                _migrationItemsViewModel.AddItem();
        }

        public void AddTabItemContentMigration()
        {
            if (IsContentActive)
                _migrationItemsViewModel.AddItemContentMigration();   
        }
        
        public void AddTabItemInfoPathFormMigration()
        {
            // No licence flag is checked here, so this tab opens whatever packages are held.
            _migrationItemsViewModel.AddInfoPathFormMigration();
        }

        public void AddTabItemImport()
        {
            if(IsImportActive)
                _migrationItemsViewModel.AddItemImport();   
        }

        public void AddTabItemExport()
        {
            if(IsExportActive)
                _migrationItemsViewModel.AddItemExport();   
        }
        
        public void AddTabItemSharePointToDatabase()
        {
            // SharePoint-to-database uses the Export flag rather than a flag of its own, so any
            // licence that enables Export also enables this tab.
            if (IsExportActive)
                _migrationItemsViewModel.AddSharePointToDatabase();
        }

        public void AddTabItemImportFromExcel()
        {
            if(IsImportExcelActive)
                _migrationItemsViewModel.AddItemImportFromExcel();   
        }

        public void AddTabItemImportMetadataInExcel()
        {
            if(IsImportMetaActive)
                _migrationItemsViewModel.AddItemImportFromMetadataInExcel();   
        }
        
        public void AddTabItemGoogleDriveImport()
        {
            if(IsGoogleActive)
                _migrationItemsViewModel.AddItemGoogleDriveImport();   
        }
        
        public void AddTabItemDropboxImport()
        {
            if(IsDropBoxActive)
                _migrationItemsViewModel.AddItemDropboxImport();   
        }

        public void AddTabItemOneDriveImport()
        {
            if(IsOneDriveActive)
                _migrationItemsViewModel.AddItemOneDriveImport();   
        }
        
        public void AddTabItemAlfresco()
        {
            if(IsAlfrescoActive)
                _migrationItemsViewModel.AddItemAlfresco();   
        }
        
        public void AddTabItemBoxImport()
        {
            if(IsBoxActive)
                _migrationItemsViewModel.AddItemBoxImport();   
        }

        public void AddTabItemBulkEditMetadata()
        {
            if(IsBulkEditActive)
                _migrationItemsViewModel.AddBulkEditView();   
        }

        public void OpenRecentHistoryItem(MigrationSessionReport item)
        {
            // The chosen session report is passed on without a licence check to open its details
            // tab.
            _migrationItemsViewModel.AddItemPreMigrationSessionDetails(item);
        }

        #endregion

        public void Handle(UpdateRecentSessions message)
        {
            try
            {
                // A message whose IsUpdate is false is ignored.
                if (message.IsUpdate)
                    ShowRecentMigrationSessions(false);
            }
            catch
            {
                // ignored
            }
        }

        public void Handle(LicenseModel message)
        {
            // A null message or a null package list returns early, leaving every flag and
            // IsPollingCompleted as they were.
            if (message?.Packages == null) return;
            // Each flag is true when some entry of SKConstant.Packages has that module and an Id
            // found in message.Packages. For example, if message.Packages holds only the Id of an
            // entry whose module is Export, and no other entry shares that Id, IsExportActive
            // becomes true and the other eleven become false.
            IsSiteObjectsActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.SiteObjects &&  message.Packages.Contains(s.Id));
            IsContentActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.ContentMigration &&  message.Packages.Contains(s.Id));
            IsBulkEditActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.MetadataBulkEdit &&  message.Packages.Contains(s.Id));
            IsExportActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.Export &&  message.Packages.Contains(s.Id));
            IsImportActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.Import &&  message.Packages.Contains(s.Id));
            IsImportMetaActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.ImportMetadataInExcel &&  message.Packages.Contains(s.Id));
            IsImportExcelActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.ImportFromExcel &&  message.Packages.Contains(s.Id));
            IsGoogleActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.GSuite &&  message.Packages.Contains(s.Id));
            IsDropBoxActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.Dropbox &&  message.Packages.Contains(s.Id));
            IsOneDriveActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.OneDrive &&  message.Packages.Contains(s.Id));
            IsBoxActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.Box &&  message.Packages.Contains(s.Id));
            IsAlfrescoActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.Alfresco &&  message.Packages.Contains(s.Id));
            // This is set only after all twelve flags have been computed, so anything that reads
            // it sees a complete set of flags.
            IsPollingCompleted = true;
        }

        public void Handle(ResetPackageMessage message)
        {
            // Chained assignment runs right to left, so each setter fires its own change
            // notification and all twelve flags end up false. IsPollingCompleted is not touched.
            IsSiteObjectsActive =
                IsContentActive =
                    IsBulkEditActive =
                        IsExportActive =
                            IsImportActive = false;
            IsImportMetaActive =
                IsImportExcelActive =
                    IsGoogleActive =
                        IsDropBoxActive =
                            IsOneDriveActive =
                                IsBoxActive =
                                    IsAlfrescoActive = false;
        }
    }

}
