/*
 * Holds a source and a destination list of permission levels and lets the user pair each source
 * level with a destination level by drag and drop. GetDefaultPermissions fills both lists, from
 * the two data providers or, when _isFSMigraion is set, from SKConstant lists, and pairs levels
 * with equal names. Drop and RemovePermissionLevel change one pairing at a time and keep each
 * destination's IsMapped flag true only while some source level points at it. AddNewPermissions
 * reconciles an already loaded mapping with the source's current levels. Save converts the source
 * list to SKPermission objects, stores them under a key built from the connections unless
 * SkipSaving is set, and exposes them in PermissionLevelMappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Messages;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Extensions;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.PermissionLevelMappings
{
    /// <summary>
    /// Implementing IDropTarget lets the drag-and-drop library call DragOver and Drop on this view
    /// model when a destination level is dragged onto a source row.
    /// </summary>
    public class TeamsPermissionLevelMappingsViewModel : BaseWidgetScreen ,IDropTarget
    {
        /// <summary>
        /// Supplies the source levels and, through Connection.SiteUrl, the first half of the save
        /// key; neither is used when _isFSMigraion is set.
        /// </summary>
        ISPDataProvider _srcContentFactory;
        ISPDataProvider _destContentFactory;
        /// <summary>
        /// Both lists start empty, so the loops in AddNewPermissions can run before anything is
        /// loaded; GetDefaultPermissions replaces the whole collections instead of filling them.
        /// </summary>
        BindableCollection<PermissionLevelResource> sourcePermissionLevels = new BindableCollection<PermissionLevelResource>();
        BindableCollection<PermissionLevelResource> destinationPermissionLevels = new BindableCollection<PermissionLevelResource>();
        /// <summary>
        /// The setter raises a change notification so bound views follow a replaced collection;
        /// adding or removing items is reported by the BindableCollection itself.
        /// </summary>
        public BindableCollection<PermissionLevelResource> SourcePermissionLevels
        {
            get { return sourcePermissionLevels; }
            set
            {
                sourcePermissionLevels = value;
                NotifyOfPropertyChange(() => SourcePermissionLevels);
            }
        }

        public BindableCollection<PermissionLevelResource> DestinationPermissionLevels
        {
            get { return destinationPermissionLevels; }
            set
            {
                destinationPermissionLevels = value;
                NotifyOfPropertyChange(() => DestinationPermissionLevels);
            }
        }

        /// <summary>
        /// Set only by Save, to the list it built most recently.
        /// </summary>
        public List<SKPermission> PermissionLevelMappings { get; set; }
        /// <summary>
        /// When true, Save still builds the mapping and fills PermissionLevelMappings but writes
        /// nothing to the store.
        /// </summary>
        public bool SkipSaving { get; set; }
        /// <summary>
        /// Selects the SKConstant lists in GetDefaultPermissions and the Constant.MyComputer key
        /// prefix in Save.
        /// </summary>
        public bool _isFSMigraion;
        public TeamsPermissionLevelMappingsViewModel(IEventAggregator eventAggregator, Guid parentVmId,
            ISPDataProvider srcContentFactory, ISPDataProvider destContentFactory, IMigrationBaseFactory migrationBaseFactory, bool isFSMigration) : base(eventAggregator, migrationBaseFactory, parentVmId)
        {
            _srcContentFactory = srcContentFactory;
            _destContentFactory = destContentFactory;
            _isFSMigraion = isFSMigration;
        }

        /// <summary>
        /// Fetch the destination mapping from the SharePoint.
        /// </summary>
        /// <returns> Return the list of destination permissions.</returns>
        public List<PermissionLevelResource> GetDestinationPermissions()
        {
            // Any exception from the provider is logged and an empty list is returned, so the
            // caller never receives null.
            List<PermissionLevelResource>  destinationPermissionLevels;
            try
            {
                
destinationPermissionLevels = _destContentFactory.GetPermissions().Select(t => new PermissionLevelResource(t)).ToList();
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
                destinationPermissionLevels = new List<PermissionLevelResource>();
            }
            return destinationPermissionLevels;
        }

        /// <summary>
        /// Adds the new permission to the saved mappings.
        /// </summary>
        public void AddNewPermissions()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("AddNewPermissions: Adding new permissions to saved mappings.");
                // First pass checks each saved pairing against the current destination list: a
                // found destination is flagged as mapped, otherwise the source level's mapping is
                // cleared.
                foreach (var sourcePermissionLevel in SourcePermissionLevels)
                {
                    var destinationPermission = DestinationPermissionLevels.FirstOrDefault(s => sourcePermissionLevel.MappedPermission == s.Name);
                    if (destinationPermission != null)
                        destinationPermission.IsMapped = true;
                    else
                    {
                        sourcePermissionLevel.MappedPermission = null;
                        sourcePermissionLevel.MappedPermissionResource = null;
                    }
                }

                // Unlike GetDefaultPermissions, the source levels are fetched on the calling
                // thread here.
                var currentSourcePermissionLevels = new BindableCollection<PermissionLevelResource>(_srcContentFactory.GetPermissions().Select(t => new PermissionLevelResource(t)).ToList());

                // Source levels missing from the saved list are added, paired by equal name just
                // as in the default load.
                foreach (var permission in currentSourcePermissionLevels)
                {
                    if (SourcePermissionLevels.FirstOrDefault(s => s.Name == permission.Name) == null)
                    {
                        var destinationPermission = DestinationPermissionLevels.FirstOrDefault(s => permission.Name == s.Name);
                        if (destinationPermission != null)
                        {
                            permission.MappedPermission = destinationPermission.Name;
                            permission.MappedPermissionResource = destinationPermission;
                            permission.IsMapped = true;
                        }
                        SourcePermissionLevels.Add(permission);
                    }
                }

                // Runs after the additions, so renamed levels are also caught. Example: saved A,
                // B, X and current A, B, Y; after adding Y the list holds four against three, and
                // X is removed. Iterating a ToList copy lets items be removed during the loop.
                if (currentSourcePermissionLevels.Count() < SourcePermissionLevels.Count())
                {
                    foreach (var permission in SourcePermissionLevels.ToList())
                    {
                        if (currentSourcePermissionLevels.FirstOrDefault(s => s.Name == permission.Name) == null)
                            SourcePermissionLevels.Remove(permission);
                    }
                }
            }

            catch (Exception exception)
            {
                // The failure is shown through the UI message and HasErrors; the lists keep
                // whatever changes were made before the exception.
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage
                {
                    ViewModelId = MigrationConfig.Id,
                    Exception = exception,
                    ExceptionMsg = SKHelper.GetExceptionMessage(exception)
                });
                HasErrors = true;
                MigrationConfig.Logger.LogException(exception, "");
            }
            finally
            {
                // IsBusy is cleared whether or not the reconciliation succeeded.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the permission mapping.
        /// </summary>
        /// <returns>Retuns the list of permission mappings.</returns>
        private List<SKPermission> BuildPermissionMapping()
        {
// Every source level is converted, mapped or not, so unmapped levels still appear in the saved
// mapping.
return new List<SKPermission>(SourcePermissionLevels.Select(p => p.MapTo<SKPermission>()).ToList());
        }

         /// <summary>
         /// Overload for a mouse handler: it runs the default load and then marks the event handled
         /// so it goes no further.
         /// </summary>
         public async Task GetDefaultPermissions(MouseButtonEventArgs e)
        {
            await GetDefaultPermissions(false);
            if (e != null)
                e.Handled = true;
        }

        /// <summary>
        /// Gets the default mapping.
        /// </summary>
        public async Task GetDefaultPermissions(bool isTeamsMigration = false)
        {
            try
            {
                IsBusy = true;
                MigrationConfig.Logger.LogInfoMessage("GetDefaultPermissions: Fetching default mappings started.");
                // In this branch both lists come from SKConstant and no name-based pairing is
                // done.
                if (_isFSMigraion)
                {
                    PrepareTeamsPermissionsLvls();
                    PrepareTeamsDestPermissionLvls();
                }
                else
                {
                    // The provider calls run on the thread pool so the UI stays responsive; each
                    // result is assigned through the property so bound views refresh.
                    SourcePermissionLevels = await Task.Run(()=>new BindableCollection<PermissionLevelResource>(_srcContentFactory.GetPermissions().Select(t => new PermissionLevelResource(t)).ToList()));
                    DestinationPermissionLevels = await Task.Run(()=> new BindableCollection<PermissionLevelResource>(_destContentFactory.GetPermissions().Select(t => new PermissionLevelResource(t)).ToList()));
                    // Pairing is by exact name: a source "Edit" and a destination "Edit" become a
                    // pair and the destination is flagged, while unmatched source levels stay
                    // unmapped.
                    foreach (var sourcePermissionLevel in SourcePermissionLevels)
                    {
                        var destinationPermissionLevel =
                            DestinationPermissionLevels.FirstOrDefault(s => sourcePermissionLevel.Name == s.Name);
                        if (destinationPermissionLevel != null)
                        {
                            sourcePermissionLevel.MappedPermission = destinationPermissionLevel.Name;
                            sourcePermissionLevel.MappedPermissionResource = destinationPermissionLevel;
                            destinationPermissionLevel.IsMapped = true;
                        }
                    }
                }
                MigrationConfig.Logger.LogInfoMessage("GetDefaultPermissions: Fetching default mappings completed.");
            }
            catch (Exception exception)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage
                {
                    ViewModelId = MigrationConfig.Id,
                    Exception = exception,
                    ExceptionMsg = SKHelper.GetExceptionMessage(exception)
                });
                HasErrors = true;
                // Only the exception message is logged here, not the full exception.
                MigrationConfig.Logger.LogInfoMessage(exception.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void PrepareTeamsPermissionsLvls()
        {
            SourcePermissionLevels = new BindableCollection<PermissionLevelResource>(SKConstant.SourcePermissions.Select(s=>new PermissionLevelResource(s)));
        }

        private void PrepareTeamsDestPermissionLvls()
        {
            DestinationPermissionLevels = new BindableCollection<PermissionLevelResource>(SKConstant.DestinationPermissions.Select(s => new PermissionLevelResource(s)));
        }

        /// <summary>
        /// Removes the permission mapping on click of clear mapping button.
        /// </summary>
        /// <param name="permission">The permission.</param>
        public void RemovePermissionLevel(PermissionLevelResource permission)
        {
            try
            {
// The destination's flag is cleared first and then set back to true when a different source level
// still maps to it. Example: A and B both map to D; removing A leaves B, so D stays mapped. If no
// destination has that name the lookup yields null and the exception is logged, leaving the source
// pairing as it was.
DestinationPermissionLevels.FirstOrDefault(p => p.Name == permission.MappedPermission).IsMapped = false;
                var isMapped =
                    SourcePermissionLevels.FirstOrDefault(
                        t => t.MappedPermission == permission.MappedPermission && t.Name != permission.Name);
                DestinationPermissionLevels.FirstOrDefault(p => p.Name == permission.MappedPermission).IsMapped = (isMapped != null);
                // The source row is looked up by name so the instance held in
                // SourcePermissionLevels is the one changed.
                SourcePermissionLevels.FirstOrDefault(t => t.Name == permission.Name).MappedPermission = null;
                SourcePermissionLevels.FirstOrDefault(t => t.Name == permission.Name).MappedPermissionResource = null;

            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Saves the mappings.
        /// </summary>
        public void Save()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Save: saving permission level mappings started");
                // Nothing is built or stored while either list is null, and
                // PermissionLevelMappings keeps its previous value.
                if (SourcePermissionLevels != null && DestinationPermissionLevels != null)
                {
                    var permissionLevelMappingMessage = new PermissionLevelMappingMessage
                    {
                        PermissionMappings = BuildPermissionMapping(),
                        ViewModelId = ParentViewModelId
                    };
                    if (!this.SkipSaving)
                    {
                        if (_isFSMigraion)
                        {
                            // The key ties saved mappings to a pair of endpoints:
                            // Constant.MyComputer with the destination site URL here, the source
                            // and destination site URLs otherwise, joined by "::".
                            permissionLevelMappingMessage.Key = Constant.MyComputer + "::" + this.MigrationConfig.DestinationConnection.SiteUrl;
                        }
                        else
                        {
                            permissionLevelMappingMessage.Key = this._srcContentFactory.Connection.SiteUrl + "::" + this._destContentFactory.Connection.SiteUrl;
                        }
                        // Stored under MappingFor.PermissionLevel at
                        // SKConstant.PermissionLevelPath.
                        MappingsStore.SaveMappings<PermissionLevelMappingMessage>(
                            MappingFor.PermissionLevel, permissionLevelMappingMessage,
                            SKConstant.PermissionLevelPath);
                    }
                    // Assigned even when SkipSaving is true, so callers can read the mapping
                    // without a write to the store.
                    this.PermissionLevelMappings = permissionLevelMappingMessage.PermissionMappings;
                }
                MigrationConfig.Logger.LogInfoMessage("Save: saving permission level mappings completed");
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Called when an item is dragged over the TargetItem
        /// </summary>
        /// <param name="dropInfo">Info about the drag</param>
        public void DragOver(IDropInfo dropInfo)
        {
            // Every drag is accepted with a highlight; the dragged type is only checked in Drop,
            // where a wrong type fails the cast and is logged.
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.All;
        }

        /// <summary>
        /// called when an item is dropped on the TargetItem
        /// </summary>
        /// <param name="dropInfo">Info about the drag/drop</param>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                // Data is the dragged destination level and TargetItem the source row it was
                // dropped on; a drop outside any row leaves TargetItem null and changes nothing.
                if (dropInfo.Data != null)
                {
                    var permissionLevel = (PermissionLevelResource)dropInfo.Data;
                    var context = (PermissionLevelResource)dropInfo.TargetItem;
                    if (context != null)
                    {
                        // Remembers the target's previous destination in fromLevel, because the
                        // pairing is overwritten below.
                        var levelFromDictionary =
                            SourcePermissionLevels.FirstOrDefault(t => t.MappedPermission == context.MappedPermission);
                        var fromLevel = context.MappedPermission;
                        if (context.MappedPermission != null)
                            DestinationPermissionLevels.FirstOrDefault(
                                p => p.Name == context.MappedPermission).IsMapped = (levelFromDictionary == null);
                        // The source row is found by name so the instance in
                        // SourcePermissionLevels receives the new pairing.
                        SourcePermissionLevels.FirstOrDefault(p => p.Name == context.Name).MappedPermission =
                            permissionLevel.Name;
                        SourcePermissionLevels.FirstOrDefault(p => p.Name == context.Name).MappedPermissionResource =
                            permissionLevel;
                        // Once the source row points at the dropped level, that destination is
                        // flagged; a name not found in the destination list throws and is logged.
                        DestinationPermissionLevels.FirstOrDefault(p => p.Name == permissionLevel.Name).IsMapped = true;
                        // After the new pairing is in place, the previous destination's flag is
                        // recomputed from all source rows. Example: S1 mapped to D1 receives D2;
                        // D1 stays flagged only if another source row still maps to D1.
                        if (fromLevel != null)
                            DestinationPermissionLevels.FirstOrDefault(p => p.Name == fromLevel).IsMapped =
                                SourcePermissionLevels.FirstOrDefault(p => p.MappedPermission == fromLevel)!=null;
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }
    }
}
