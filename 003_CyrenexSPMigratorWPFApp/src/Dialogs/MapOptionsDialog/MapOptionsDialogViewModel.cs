using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Cloud.Box;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog;
using System;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// The mappings menu of a migration or import screen (its "template" menu): opens the mapping
    /// dialogs for the screen's source and destination, which save their mappings in the mappings
    /// store under the key the screen reads them back with ("source site::destination site"; for a
    /// file import "module::destination site"; for a Box import "Box account::destination site").
    /// </summary>
    public class MapOptionsDialogViewModel : DialogBase
    {
        private readonly ISPDataProvider _sourceContentFactory;
        private readonly ISPDataProvider _destinationContentFactory;
        private PermissionLevelMappingsDialogViewModel permissionLevelMappings;

        public MapOptionsDialogViewModel(Guid parentViewModelId, IEventAggregator eventAggregator, ISPDataProvider sourceContentFactory, ISPDataProvider destinationContentFactory,
            IMigrationBaseFactory migrationBaseFactory, int selectedTabIndex = 0, bool isFromImport = false, IBoxService boxService = null, string boxLoginUserName = null)
            : base(eventAggregator, migrationBaseFactory)
        {
            ParentViewModelId = parentViewModelId;
            _sourceContentFactory = sourceContentFactory;
            _destinationContentFactory = destinationContentFactory;
            SelectedTabIndex = selectedTabIndex;
            BoxService = boxService;
            BoxLoginUserName = boxLoginUserName;
            // An import has no SharePoint source: its mappings are keyed by the module (a Box import
            // by its account).
            IsFromImport = isFromImport || (sourceContentFactory?.Connection == null && string.IsNullOrEmpty(boxLoginUserName));
            PopupTitle = "Mappings";
        }

        /// <summary>The tab of the screen that opened the menu.</summary>
        public int SelectedTabIndex { get; }
        public bool IsFromImport { get; }
        public IBoxService BoxService { get; }
        public string BoxLoginUserName { get; }

        /// <summary>The open permission level mappings, or null while none is open.</summary>
        public PermissionLevelMappingsDialogViewModel PermissionLevelMappings
        {
            get => permissionLevelMappings;
            set { permissionLevelMappings = value; NotifyOfPropertyChange(() => PermissionLevelMappings); NotifyOfPropertyChange(() => CanSaveMappings); }
        }

        /// <summary>
        /// Shows the permission level mappings: the destination's levels against the source's (an
        /// import grants the destination's own levels), paired by name until changed.
        /// </summary>
        public async Task MapPermissionLevels()
        {
            var mappings = new PermissionLevelMappingsDialogViewModel(EventAggregator, ParentViewModelId,
                IsFromImport ? _destinationContentFactory : _sourceContentFactory ?? _destinationContentFactory, _destinationContentFactory, MigrationConfig)
            {
                IsFromImport = IsFromImport,
                BoxLoginUserName = BoxLoginUserName
            };
            PermissionLevelMappings = mappings;
            await mappings.GetDefaultPermissions(false);
        }

        public bool CanSaveMappings => PermissionLevelMappings != null;

        /// <summary>Saves the open mappings to the store and closes the menu.</summary>
        public async Task SaveMappings()
        {
            var mappings = PermissionLevelMappings;
            if (mappings == null)
                return;
            await Task.Run(() => mappings.Save());
            Proceed(mappings.PermissionLevelMappings);
        }
    }
}
