using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Copy options of the site objects screen for users, groups, permission levels and term store
    /// items: what to do with objects the destination already has, with errors and warnings, and
    /// whether the saved user and group mappings apply. Copy sends the SKMigrationTemplate to the
    /// screen (ParentId), which keeps it (and starts the term store copy), then ends the dialog Ok.
    /// </summary>
    public class SiteItemCopyOptionsDialogViewModel : MetroDialogViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private SilentModeActionBehaviour silentModeActionBehaviour = new SilentModeActionBehaviour();
        private bool isDefaultUserOrGroupMappings = true;

        public SiteItemCopyOptionsDialogViewModel(IEventAggregator eventAggregator, Guid parentViewModelId, IMigrationBaseFactory migrationBaseFactory,
            SharePointSiteObject siteObject, IMetroDialogManager dialogManager)
        {
            _eventAggregator = eventAggregator;
            ParentId = parentViewModelId;
            SiteObject = siteObject;
            DialogManager = dialogManager;
        }

        public SharePointSiteObject SiteObject { get; }
        public IMetroDialogManager DialogManager { get; }

        /// <summary>The group explorer is drilled into a group: the selection is that group's members.</summary>
        public bool IsDrillDownIntoGrp { get; set; }
        public List<object> SelectedItems { get; set; } = new List<object>();
        public List<object> MetaDataSelectedItems { get; set; } = new List<object>();
        public List<SKTermGroup> skTermGrps { get; set; } = new List<SKTermGroup>();
        /// <summary>The target term group, or term set, the term store items go under.</summary>
        public object DestSelectedItem { get; set; }

        public SilentModeActionBehaviour SilentModeActionBehaviour { get => silentModeActionBehaviour; set { silentModeActionBehaviour = value; NotifyOfPropertyChange(() => SilentModeActionBehaviour); } }
        public bool IsDefaultUserOrGroupMappings { get => isDefaultUserOrGroupMappings; set { isDefaultUserOrGroupMappings = value; NotifyOfPropertyChange(() => IsDefaultUserOrGroupMappings); } }

        /// <summary>The user and group mappings apply to users, groups and permission levels, not to term store items.</summary>
        public bool ShowMappings => !IsTermStore;
        private bool IsTermStore => SiteObject == SharePointSiteObject.ManagedMetaData || SiteObject == SharePointSiteObject.TaxonomySessionGroup;

        /// <summary>What the copy takes, e.g. "3 group member(s)" or "2 term store item(s) to Department".</summary>
        public string HeaderText
        {
            get
            {
                if (IsTermStore)
                {
                    var destination = (DestSelectedItem as MetaDataTermGroup)?.Name ?? (DestSelectedItem as MetaDataTermSet)?.Label;
                    return $"{MetaDataSelectedItems?.Count ?? 0} term store item(s)" + (string.IsNullOrEmpty(destination) ? string.Empty : $" to {destination}");
                }
                var what = IsDrillDownIntoGrp ? "group member(s)" : SiteObject.ToString().ToLowerInvariant();
                return $"{SelectedItems?.Count ?? 0} {what}";
            }
        }

        public void Copy()
        {
            // The services decide on an existing user, group, permission level or term store item by
            // SiteObjectExistsBehaviour: skipping existing items skips it, any other choice merges into it.
            SilentModeActionBehaviour.SiteObjectExistsBehaviour = SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.SkipItem
                ? SiteObjectExistsBehaviour.Skip : SiteObjectExistsBehaviour.MergeSourceWithDestination;
            var template = new SKMigrationTemplate(SilentModeActionBehaviour, new ListCopyOption())
            {
                ViewModelId = ParentId,
                IsDefaultUserOrGroupMappings = !IsTermStore && IsDefaultUserOrGroupMappings
            };
            // Delivered before the dialog ends, so the screen holds the template when it goes on.
            _eventAggregator?.PublishOnUIThread(template);
            Continue();
        }
    }
}
