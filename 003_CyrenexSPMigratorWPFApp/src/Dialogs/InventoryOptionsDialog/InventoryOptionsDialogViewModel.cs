using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Options of an inventory (the pre-copy listing of what a source holds and what the destination
    /// would refuse): the destination's SharePoint version, whether characters SharePoint refuses are
    /// replaced and with what, the URL length limit, and for file system imports Office properties
    /// and hidden files. Start answers Ok with a StartInventoryMessage.
    /// </summary>
    public class InventoryOptionsDialogViewModel : DialogBase
    {
        private readonly MigrationModule _migrationModule;
        private bool canAllowSpecialChars;
        private string replaceWith = "_";
        private bool isLimitto256 = true;
        private bool canExtractOfficeProperties;
        private bool canIncludeHiddenFiles;
        private SharePointVersion spVersion;
        private Visibility replaceWithErrorVisibility = Visibility.Collapsed;

        public InventoryOptionsDialogViewModel(IEventAggregator eventAggregator, Guid parentViewModelId, MigrationModule migrationModule,
            MigrationConfigPackage migrationConfig, Connection targetConnection, bool isListOrLibraryInventory = true)
            : base(eventAggregator, migrationConfig, parentViewModelId)
        {
            _migrationModule = migrationModule;
            IsListOrLibraryInventory = isListOrLibraryInventory;
            PopupTitle = "Inventory options";
            SPVersions = Enum.GetValues(typeof(SharePointVersion)).Cast<SharePointVersion>().Distinct().ToList();
            // The destination's own version when the connection knows it.
            SPVersion = targetConnection?.SPVersion ?? default;
        }

        /// <summary>The inventory lists the items of the selected lists/libraries (rather than a site's objects).</summary>
        public bool IsListOrLibraryInventory { get; }

        /// <summary>Office properties and hidden files apply to file system imports only.</summary>
        public bool IsFileSystemImport => _migrationModule == MigrationModule.ImportContent;

        public List<SharePointVersion> SPVersions { get; }
        public SharePointVersion SPVersion { get => spVersion; set { spVersion = value; NotifyOfPropertyChange(() => SPVersion); } }
        public bool CanAllowSpecialChars { get => canAllowSpecialChars; set { canAllowSpecialChars = value; NotifyOfPropertyChange(() => CanAllowSpecialChars); } }
        public string ReplaceWith { get => replaceWith; set { replaceWith = value; NotifyOfPropertyChange(() => ReplaceWith); } }
        public bool IsLimitto256 { get => isLimitto256; set { isLimitto256 = value; NotifyOfPropertyChange(() => IsLimitto256); } }
        public bool CanExtractOfficeProperties { get => canExtractOfficeProperties; set { canExtractOfficeProperties = value; NotifyOfPropertyChange(() => CanExtractOfficeProperties); } }
        /// <summary>Read back by the file system import screen after Ok.</summary>
        public bool CanIncludeHiddenFiles { get => canIncludeHiddenFiles; set { canIncludeHiddenFiles = value; NotifyOfPropertyChange(() => CanIncludeHiddenFiles); } }
        public Visibility ReplaceWithErrorVisibility { get => replaceWithErrorVisibility; set { replaceWithErrorVisibility = value; NotifyOfPropertyChange(() => ReplaceWithErrorVisibility); } }

        /// <summary>
        /// Replacing refused characters needs a replacement that is itself allowed: not empty and none
        /// of the characters SharePoint refuses in names.
        /// </summary>
        public void Start()
        {
            if (CanAllowSpecialChars && (string.IsNullOrEmpty(ReplaceWith) || ReplaceWith.IndexOfAny(RefusedChars) >= 0))
            {
                ReplaceWithErrorVisibility = Visibility.Visible;
                return;
            }
            ReplaceWithErrorVisibility = Visibility.Collapsed;
            Proceed(new StartInventoryMessage
            {
                ViewModelId = ParentViewModelId,
                ImportCopyOptionsMessage = new ImportCopyOptionsMessage
                {
                    ViewModelId = ParentViewModelId,
                    SPVersion = SPVersion,
                    CanAllowSpecialChars = CanAllowSpecialChars,
                    ReplaceWith = CanAllowSpecialChars ? ReplaceWith : string.Empty,
                    IsLimitto256 = IsLimitto256,
                    CanExtractOfficeProperties = IsFileSystemImport && CanExtractOfficeProperties
                }
            });
        }

        /// <summary>Characters SharePoint refuses in file and folder names.</summary>
        public static readonly char[] RefusedChars = { '"', '*', ':', '<', '>', '?', '/', '\\', '|', '#', '%' };
    }
}
