using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Shows a site's managed metadata term store as a tree (store, term groups, term sets, terms)
    /// on one side of the migration screen. The store is read once per load; a term group's term
    /// sets are put into the tree when the group is first expanded. The selection tells the screen
    /// what to copy (SelectedItems, CurrentTermGroup/CurrentTermSet/CurrentTerm, TermSetGroups) and
    /// raises ItemsSelected. Terms dragged from the other side's tree and dropped here start the
    /// screen's term store copy (a DraggedMessage); the node dropped on becomes this side's pick.
    /// </summary>
    public class ManagedMetadataExplorerViewModel : ExplorerViewBase, IDropTarget
    {
        private BindableCollection<MetaDataGroupSet> managedDataGroupSet = new BindableCollection<MetaDataGroupSet>();
        private BindableCollection<object> selectedItems = new BindableCollection<object>();
        private BindableCollection<SKTermGroup> termSetGroups = new BindableCollection<SKTermGroup>();
        private BindableCollection<int> languages = new BindableCollection<int>();
        private MetaDataTermGroup currentTermGroup;
        private MetaDataTermSet currentTermSet;
        private MetaDataTerm currentTerm;
        private int selectedLanguage;
        private string siteUrl;

        public ManagedMetadataExplorerViewModel(IMigrationBaseFactory migrationBaseFactory, ISPDataProvider spContentManager, IMetroDialogManager dialogManager,
            IEventAggregator eventAggregator, Guid parentViewModelId, ExplorerPosition position)
            : base(migrationBaseFactory, eventAggregator, position, parentViewModelId)
        {
            SPContentManager = spContentManager;
            DialogManager = dialogManager;
            SiteUrl = spContentManager.Connection?.SiteUrl ?? spContentManager.SiteUrl;
            // Not awaited: the constructor cannot; a failure is shown in place of the tree.
            _ = LoadTermStore();
        }

        /// <summary>Raised whenever the selection changes.</summary>
        public event EventHandler<EventArgs> ItemsSelected;

        private ISPDataProvider SPContentManager { get; }

        /// <summary>The store as last read; the tree's nodes are built from it.</summary>
        private SKTermStore TermStore { get; set; }

        /// <summary>The tree's root: the term store (one entry once loaded).</summary>
        public BindableCollection<MetaDataGroupSet> ManagedDataGroupSet
        {
            get => managedDataGroupSet;
            set
            {
                managedDataGroupSet = value;
                NotifyOfPropertyChange(() => ManagedDataGroupSet);
            }
        }

        /// <summary>The selected node (the store, a group, a set or a term); the tree selects one node at a time.</summary>
        public BindableCollection<object> SelectedItems
        {
            get => selectedItems;
            set
            {
                selectedItems = value;
                NotifyOfPropertyChange(() => SelectedItems);
            }
        }

        /// <summary>
        /// For a selected term set: its term group holding a copy of the set with all its terms, as the
        /// term set migration, its checks and the export take it. Empty for any other selection.
        /// </summary>
        public BindableCollection<SKTermGroup> TermSetGroups
        {
            get => termSetGroups;
            set
            {
                termSetGroups = value;
                NotifyOfPropertyChange(() => TermSetGroups);
            }
        }

        /// <summary>The selected term group; null unless a group is selected (term sets are copied into it).</summary>
        public MetaDataTermGroup CurrentTermGroup
        {
            get => currentTermGroup;
            set
            {
                currentTermGroup = value;
                NotifyOfPropertyChange(() => CurrentTermGroup);
            }
        }

        /// <summary>The selected term set, or the set of the selected term (terms are copied into it).</summary>
        public MetaDataTermSet CurrentTermSet
        {
            get => currentTermSet;
            set
            {
                currentTermSet = value;
                NotifyOfPropertyChange(() => CurrentTermSet);
            }
        }

        /// <summary>The selected term; null unless a term is selected.</summary>
        public MetaDataTerm CurrentTerm
        {
            get => currentTerm;
            set
            {
                currentTerm = value;
                NotifyOfPropertyChange(() => CurrentTerm);
            }
        }

        /// <summary>The languages (LCID) the store's labels are given in, its default language first.</summary>
        public BindableCollection<int> Languages
        {
            get => languages;
            set
            {
                languages = value;
                NotifyOfPropertyChange(() => Languages);
            }
        }

        /// <summary>The language term sets are labelled in; a set without a name in it keeps its default name.</summary>
        public int SelectedLanguage
        {
            get => selectedLanguage;
            set
            {
                selectedLanguage = value;
                NotifyOfPropertyChange(() => SelectedLanguage);
                ApplyLanguage();
            }
        }

        public string SiteUrl
        {
            get => siteUrl;
            set
            {
                siteUrl = value;
                NotifyOfPropertyChange(() => SiteUrl);
            }
        }

        /// <summary>
        /// Reads the term store and the web's id and rebuilds the tree. A failure is logged and shown
        /// in place of the tree (HasErrors, NoItemsText); it never reaches the caller.
        /// </summary>
        private async Task LoadTermStore()
        {
            IsBusy = true;
            HasErrors = false;
            try
            {
                SPContentManager.Connection = await GetConnectionCookies(SPContentManager.Connection);
                if (!HasErrors)
                {
                    var loaded = await Task.Run(() => new { Web = SPContentManager.GetWeb(), Store = SPContentManager.GetTermStore() });
                    WebId = loaded.Web?.Id;
                    TermStore = loaded.Store;
                    ManagedDataGroupSet = TermStore == null
                        ? new BindableCollection<MetaDataGroupSet>()
                        : new BindableCollection<MetaDataGroupSet> { ToNode(TermStore) };
                    Languages = new BindableCollection<int>(ReadLanguages(TermStore));
                    selectedLanguage = TermStore?.DefaultLanguage ?? 0;
                    NotifyOfPropertyChange(() => SelectedLanguage);
                    NoItemsText = "No term groups found";
                }
                else
                {
                    NoItemsText = "Unable to connect to the site";
                }
            }
            catch (Exception e)
            {
                HasErrors = true;
                TermStore = null;
                ManagedDataGroupSet = new BindableCollection<MetaDataGroupSet>();
                NoItemsText = e.Message;
                MigrationConfig?.Logger?.LogException(e, "");
            }
            finally
            {
                ClearSelection();
                HasItems = ManagedDataGroupSet.Any(s => s.TermGroups.Count > 0);
                IsBusy = false;
            }
        }

        /// <summary>Reads the term store again (after a migration into it, or on the Refresh button).</summary>
        public async Task RefreshCollection()
        {
            await LoadTermStore();
        }

        /// <summary>Asks the screen showing this explorer to export the selection to Excel.</summary>
        public void ExportMMD()
        {
            EventAggregator?.PublishOnUIThread(new ExportToExcelMessage
            {
                ViewModelId = ParentViewModelId,
                SharePointSiteObject = SharePointSiteObject.ManagedMetaData
            });
        }

        /// <summary>On a group's first expansion, replaces its placeholder with its term sets (each with all its terms).</summary>
        public void ItemExpanded(MetaDataTermGroup group)
        {
            if (group == null || !(group.TermSets.Count == 1 && group.TermSets[0].TermSetID == Guid.Empty))
                return;
            var source = TermStore?.TermGroups?.FirstOrDefault(g => g.Id == group.GroupID);
            group.TermSets.Clear();
            if (source?.TermSets != null)
                group.TermSets.AddRange(source.TermSets.Select(s => ToNode(s, source)));
            ApplyLanguage();
        }

        /// <summary>Fills a term set's terms when the tree holds none yet but the store has some.</summary>
        public void ItemExpanded(MetaDataTermSet termSet)
        {
            if (termSet == null || termSet.Terms.Count > 0)
                return;
            var source = FindTermSet(termSet.TermSetID);
            if (source?.Terms != null)
                termSet.Terms.AddRange(ToNodes(source.Terms, source));
        }

        /// <summary>
        /// Takes the tree's selected node as the selection: the store, a term group, a term set or a
        /// term. CurrentTermGroup, CurrentTermSet and CurrentTerm say where a copy from the other side
        /// would go; TermSetGroups holds a selected set under its group. Raises ItemsSelected.
        /// </summary>
        public void OnItemSelected(object item)
        {
            SelectedItems.Clear();
            TermSetGroups.Clear();
            CurrentTermGroup = item as MetaDataTermGroup;
            CurrentTerm = item as MetaDataTerm;
            CurrentTermSet = item as MetaDataTermSet ?? (CurrentTerm != null ? FindNode(CurrentTerm.TermSetID) : null);

            // A placeholder node stands for nothing that can be copied.
            if (item is MetaDataGroupSet || CurrentTermGroup != null || CurrentTerm != null && CurrentTerm.TermId != Guid.Empty
                || item is MetaDataTermSet set && set.TermSetID != Guid.Empty)
                SelectedItems.Add(item);

            if (item is MetaDataTermSet selectedSet && selectedSet.TermSetID != Guid.Empty)
            {
                var group = TermStore?.TermGroups?.FirstOrDefault(g => g.Id == selectedSet.GroupID);
                var source = group?.TermSets?.FirstOrDefault(s => s.Id == selectedSet.TermSetID);
                if (source != null)
                    TermSetGroups.Add(new SKTermGroup { Id = group.Id, Name = group.Name, Description = group.Description, TermSets = new List<SKTermSet> { Copy(source) } });
            }

            ItemsSelected?.Invoke(this, EventArgs.Empty);
        }

        private void ClearSelection()
        {
            SelectedItems.Clear();
            TermSetGroups.Clear();
            CurrentTermGroup = null;
            CurrentTermSet = null;
            CurrentTerm = null;
            ItemsSelected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Labels every term set in the tree in SelectedLanguage, or in its default name when it has none there.</summary>
        private void ApplyLanguage()
        {
            foreach (var set in ManagedDataGroupSet.SelectMany(s => s.TermGroups).SelectMany(g => g.TermSets).Where(s => s.TermSetID != Guid.Empty))
            {
                var source = FindTermSet(set.TermSetID);
                set.Label = set.NameByLanguage != null && set.NameByLanguage.TryGetValue(SelectedLanguage, out var name) && !string.IsNullOrEmpty(name)
                    ? name
                    : source?.Label;
            }
        }

        private static IEnumerable<int> ReadLanguages(SKTermStore store)
        {
            if (store == null)
                return Enumerable.Empty<int>();
            var others = (store.TermGroups ?? new List<SKTermGroup>())
                .SelectMany(g => g.TermSets ?? new List<SKTermSet>())
                .SelectMany(s => s.NameByLanguage?.Keys ?? Enumerable.Empty<int>())
                .Where(l => l != store.DefaultLanguage)
                .Distinct()
                .OrderBy(l => l);
            return new[] { store.DefaultLanguage }.Concat(others);
        }

        private SKTermSet FindTermSet(Guid termSetId)
        {
            return TermStore?.TermGroups?.SelectMany(g => g.TermSets ?? new List<SKTermSet>()).FirstOrDefault(s => s.Id == termSetId);
        }

        private MetaDataTermSet FindNode(Guid termSetId)
        {
            return ManagedDataGroupSet.SelectMany(s => s.TermGroups).SelectMany(g => g.TermSets).FirstOrDefault(s => s.TermSetID == termSetId);
        }

        /// <summary>The store's node; each group that has term sets gets a placeholder set until it is expanded.</summary>
        private static MetaDataGroupSet ToNode(SKTermStore store)
        {
            var node = new MetaDataGroupSet { RootID = store.Id, RootName = store.Name, DefaultLanguage = store.DefaultLanguage };
            foreach (var group in store.TermGroups ?? new List<SKTermGroup>())
            {
                var groupNode = new MetaDataTermGroup { GroupID = group.Id, Name = group.Name, Description = group.Description };
                if (group.TermSets?.Count > 0)
                    groupNode.TermSets.Add(new MetaDataTermSet { Label = "Loading...", GroupID = group.Id, Group = group.Name });
                node.TermGroups.Add(groupNode);
            }
            return node;
        }

        private static MetaDataTermSet ToNode(SKTermSet set, SKTermGroup group)
        {
            var node = new MetaDataTermSet
            {
                TermSetID = set.Id,
                GroupID = group.Id,
                Group = set.TermGroup ?? group.Name,
                Label = set.Label,
                Description = set.Description,
                IsAvailableForTagging = set.IsAvailableForTagging,
                IsOpenforTermCreation = set.IsOpenforTermCreation,
                StakeHolders = set.StakeHolders,
                Contact = set.Contact,
                CustomSortOrder = set.CustomSortOrder,
                CustomProperties = set.CustomProperties,
                TermSetType = set.TermSetType,
                NameByLanguage = set.NameByLanguage
            };
            if (set.Terms != null)
                node.Terms.AddRange(ToNodes(set.Terms, set));
            return node;
        }

        /// <summary>The term nodes with the terms under them, by name (the store keeps no order).</summary>
        private static IEnumerable<MetaDataTerm> ToNodes(IEnumerable<SKTerm> terms, SKTermSet set)
        {
            return terms.OrderBy(t => t.Label).Select(t =>
            {
                var node = new MetaDataTerm
                {
                    TermId = t.Id,
                    Name = t.Label,
                    Description = t.Description,
                    DescriptionByLanguage = t.DescriptionByLanguage,
                    TermSetID = set.Id,
                    TermSet = t.TermSet ?? set.Label
                };
                if (t.Terms != null)
                    node.Terms.AddRange(ToNodes(t.Terms, set));
                return node;
            }).ToList();
        }

        /// <summary>A drag of the other side's tree may be dropped; a drag that started here may not.</summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data != null)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = IsDragSource ? System.Windows.DragDropEffects.None : System.Windows.DragDropEffects.Copy;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (IsDragSource)
                return;
            if (dropInfo.TargetItem is MetaDataTermGroup || dropInfo.TargetItem is MetaDataTermSet || dropInfo.TargetItem is MetaDataTerm)
                OnItemSelected(dropInfo.TargetItem);
            var kind = dropInfo.Data is MetaDataTerm ? SharePointSiteObject.ManagedMetaDataTerm
                : dropInfo.Data is MetaDataTermSet ? SharePointSiteObject.ManagedMetaDataTermSet : SharePointSiteObject.ManagedMetaDataGroup;
            EventAggregator?.PublishOnUIThread(new DraggedMessage { ViewModelId = MigrationConfig?.Id ?? ParentViewModelId, SharePointSiteObject = kind });
        }

        /// <summary>A copy of a term set (its terms shared), so callers that reset Terms leave the store as read.</summary>
        private static SKTermSet Copy(SKTermSet set)
        {
            return new SKTermSet
            {
                Id = set.Id,
                Label = set.Label,
                Description = set.Description,
                TermGroup = set.TermGroup,
                IsAvailableForTagging = set.IsAvailableForTagging,
                IsOpenforTermCreation = set.IsOpenforTermCreation,
                StakeHolders = set.StakeHolders,
                Contact = set.Contact,
                CustomSortOrder = set.CustomSortOrder,
                CustomProperties = set.CustomProperties,
                TermSetType = set.TermSetType,
                NameByLanguage = set.NameByLanguage,
                Terms = set.Terms == null ? null : new ConcurrentBag<SKTerm>(set.Terms)
            };
        }
    }
}
