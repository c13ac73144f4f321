using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog
{
    /// <summary>
    /// The permission level mappings of a copy: the source site's levels, the destination site's
    /// levels, and which destination level each source level is granted as. A destination level is
    /// dragged onto a source level to pair them; by default levels of the same name are paired.
    /// Save keeps the pairs in the mappings store ("source site::destination site", or for an import
    /// "module::destination site") and in PermissionLevelMappings.
    /// </summary>
    public class PermissionLevelMappingsDialogViewModel : DialogBase, IDropTarget
    {
        private readonly ISPDataProvider _srcContentFactory;
        private readonly ISPDataProvider _destContentFactory;

        public PermissionLevelMappingsDialogViewModel(IEventAggregator eventAggregator, Guid id,
            ISPDataProvider srcContentFactory, ISPDataProvider destContentFactory, MigrationConfigPackage migrationConfig)
            : base(eventAggregator, migrationConfig, id)
        {
            _srcContentFactory = srcContentFactory;
            _destContentFactory = destContentFactory;
            SetConfig();
        }

        /// <summary>The source is a file import into the destination: the mappings are keyed by the module.</summary>
        public bool IsFromImport { get; set; }

        /// <summary>The Box account a Box import reads as: its mappings are keyed by it (as the Box import screen reads them).</summary>
        public string BoxLoginUserName { get; set; }

        public List<SKPermission> PermissionLevelMappings { get; set; }

        private BindableCollection<PermissionLevelResource> sourcePermissionLevels = new BindableCollection<PermissionLevelResource>();
        public BindableCollection<PermissionLevelResource> SourcePermissionLevels
        {
            get { return sourcePermissionLevels; }
            set { sourcePermissionLevels = value; NotifyOfPropertyChange(() => SourcePermissionLevels); }
        }

        private BindableCollection<PermissionLevelResource> destinationPermissionLevels = new BindableCollection<PermissionLevelResource>();
        public BindableCollection<PermissionLevelResource> DestinationPermissionLevels
        {
            get { return destinationPermissionLevels; }
            set { destinationPermissionLevels = value; NotifyOfPropertyChange(() => DestinationPermissionLevels); }
        }

        /// <summary>The "reset to default" link: pairs the levels by name again.</summary>
        public async Task GetDefaultPermissions(MouseButtonEventArgs e)
        {
            await GetDefaultPermissions(false);
            if (e != null)
                e.Handled = true;
        }

        /// <summary>
        /// Reads both sides' levels and pairs each source level with the destination level of the
        /// same name; the others stay unpaired.
        /// </summary>
        public async Task GetDefaultPermissions(bool isTeamsMigration)
        {
            try
            {
                IsBusy = true;
                MigrationConfig.Logger.LogInfoMessage("GetDefaultPermissions: Fetching default mappings started.");
                var source = await Task.Run(() => _srcContentFactory.GetPermissions().Select(p => new PermissionLevelResource(p)).ToList());
                var destination = await Task.Run(() => _destContentFactory.GetPermissions().Select(p => new PermissionLevelResource(p)).ToList());
                foreach (var sourceLevel in source)
                {
                    var destinationLevel = destination.FirstOrDefault(d => d.Name == sourceLevel.Name);
                    sourceLevel.MappedPermission = destinationLevel?.Name;
                    sourceLevel.MappedPermissionResource = destinationLevel;
                    if (destinationLevel != null)
                        destinationLevel.IsMapped = true;
                }
                SourcePermissionLevels = new BindableCollection<PermissionLevelResource>(source);
                DestinationPermissionLevels = new BindableCollection<PermissionLevelResource>(destination);
                MigrationConfig.Logger.LogInfoMessage("GetDefaultPermissions: Fetching default mappings completed.");
            }
            catch (Exception exception)
            {
                EventAggregator?.PublishOnUIThread(new ExceptionPublishMessage
                {
                    ViewModelId = MigrationConfig.Id,
                    Exception = exception,
                    ExceptionMsg = SKHelper.GetExceptionMessage(exception)
                });
                MigrationConfig.Logger.LogException(exception, string.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears a source level's pair; its destination stays marked while another source level
        /// still maps to it.
        /// </summary>
        public void RemovePermissionLevel(PermissionLevelResource permission)
        {
            if (permission?.MappedPermission == null)
                return;
            var mappedTo = permission.MappedPermission;
            permission.MappedPermission = null;
            permission.MappedPermissionResource = null;
            var destination = DestinationPermissionLevels.FirstOrDefault(p => p.Name == mappedTo);
            if (destination != null)
                destination.IsMapped = SourcePermissionLevels.Any(s => s.MappedPermission == mappedTo);
        }

        /// <summary>
        /// Builds the mappings, one a source level (unpaired ones included, granted under their own
        /// name), and saves them to the mappings store.
        /// </summary>
        public void Save()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Save: saving permission level mappings started");
                var message = new PermissionLevelMappingMessage
                {
                    PermissionMappings = SourcePermissionLevels.Select(p => new SKPermission
                    {
                        Name = p.Name,
                        Description = p.Description,
                        SPSiteObject = p.SPSiteObject,
                        MappedPermissionLevel = p.DestUserOrGroup
                    }).ToList(),
                    ViewModelId = ParentViewModelId,
                    Key = IsFromImport
                        ? $"{MigrationConfig.MigrationModule}::{_destContentFactory.Connection.SiteUrl}"
                        : !string.IsNullOrEmpty(BoxLoginUserName)
                            ? $"{BoxLoginUserName}::{_destContentFactory.Connection.SiteUrl}"
                            : $"{_srcContentFactory.Connection.SiteUrl}::{_destContentFactory.Connection.SiteUrl}"
                };
                MappingsStore.SaveMappings(MappingFor.PermissionLevel, message, SKConstant.PermissionLevelPath);
                PermissionLevelMappings = message.PermissionMappings;
                MigrationConfig.Logger.LogInfoMessage("Save: saving permission level mappings completed");
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, string.Empty);
            }
        }

        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is PermissionLevelResource && dropInfo.TargetItem is PermissionLevelResource)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Copy;
            }
        }

        /// <summary>A destination level dropped on a source level pairs them, replacing its earlier pair.</summary>
        public void Drop(IDropInfo dropInfo)
        {
            var destination = dropInfo.Data as PermissionLevelResource;
            var source = dropInfo.TargetItem as PermissionLevelResource;
            if (destination == null || source == null || !SourcePermissionLevels.Contains(source) || !DestinationPermissionLevels.Contains(destination))
                return;
            RemovePermissionLevel(source);
            source.MappedPermission = destination.Name;
            source.MappedPermissionResource = destination;
            destination.IsMapped = true;
        }
    }
}
