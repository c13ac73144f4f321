/*
 * Builds the rows of the Compare Inheritance dialog. The constructor starts Compare, which reads
 * the role assignments of the chosen site (or list) and of its parent through an ISecurityManager,
 * passes both to BuildItems and keeps the result in _allItems. Filter then copies either all rows
 * or only the differing ones into the bound Items, and it runs again whenever ShowOnlyDifferences
 * changes. Compare is async void, so the constructor returns before any rows exist, and IsBusy
 * marks the wait.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.InheritanceCheckDialog
{
    /// <summary>
    /// Compares the permissions of a site that has its own with those of its parent (the Compare
    /// Inheritance button of a groups pane): a row a principal, marked where the two differ.
    /// </summary>
    public class InheritanceCheckDialogViewModel : SecurityManagerDialogBase
    {
        private readonly Connection _connection;
        private BindableCollection<InheritanceCheckItem> items;
        private bool showOnlyDifferences;
        /// <summary>
        /// Every row of the last comparison, before the differences filter. It stays empty until a
        /// comparison succeeds, so toggling the filter early shows nothing.
        /// </summary>
        private List<InheritanceCheckItem> _allItems = new List<InheritanceCheckItem>();

        public InheritanceCheckDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Resource site, Connection connection, Guid parentId)
            : base(eventAggregator, migrationBaseFactory)
        {
            _connection = connection;
            SelectedSite = site;
            ParentViewModelId = parentId;
            PopupTitle = $"Compare Inheritance: {site?.Name}";
            PopupHeight = 700;
            FetchResolutionsAndSetPopupMeasuremnets();
            // Not awaited: Compare handles its own failures and shows them as toasts.
            Compare();
        }

        public Resource SelectedSite { get; }

        public BindableCollection<InheritanceCheckItem> Items
        {
            get { return items; }
            set { items = value; NotifyOfPropertyChange(() => Items); }
        }

        /// <summary>Hides the principals whose levels are the same on the site and its parent.</summary>
        public bool ShowOnlyDifferences
        {
            get { return showOnlyDifferences; }
            set { showOnlyDifferences = value; NotifyOfPropertyChange(() => ShowOnlyDifferences); Filter(); }
        }

        /// <summary>Reads both sides and builds the rows; a failure is told in a toast and leaves no rows.</summary>
        public async void Compare()
        {
            try
            {
                IsBusy = true;
                InitializeCancellationToken();
                using (ISecurityManager securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    // A list (or library) is compared with its web.
                    Guid? listId = SelectedSite.NodeType == SharePointSiteObject.List || SelectedSite.NodeType == SharePointSiteObject.Library
                        ? Guid.Parse(SelectedSite.ID) : (Guid?)null;
                    // The site is read first, then the parent, each awaited in turn. A list node
                    // whose ID is not a GUID has already thrown at Guid.Parse above, and that
                    // lands in the general catch.
                    var site = await securityManager.GetRoleAssignments(_connection, SelectedSite.SiteUrl, listId);
                    var parent = await securityManager.GetParentRoleAssignments(_connection, SelectedSite.SiteUrl, listId);
                    _allItems = BuildItems(site, parent);
                }
                // Applies the current ShowOnlyDifferences to the new rows, so a box ticked while
                // loading still takes effect.
                Filter();
            }
            catch (OperationCanceledException ex)
            {
                OperationCancelled();
                NotifyOperationCancelledMsg("Compare Inheritance");
                ShowNotification();
                MigrationConfig.Logger.LogException(ex);
            }
            catch (Exception ex)
            {
                NotifyError(ex, $"Unable to compare the permissions of '{SelectedSite?.Name}' with its parent.", "Compare Inheritance");
                ShowNotification();
            }
            finally
            {
                IsBusy = false;
                // On failure or cancel Items keeps its earlier value (null before any success), so
                // HasItems reflects the last rows shown.
                HasItems = Items != null && Items.Count > 0;
            }
        }

        /// <summary>
        /// A row a principal (by login name) of either side, the levels sorted by name: the same
        /// levels on both sides are Common; levels the parent gives beyond the site's are WRTParent;
        /// otherwise (the site gives more, or other levels) WRTChild.
        /// </summary>
        public static List<InheritanceCheckItem> BuildItems(List<SKMRoleAssignment> site, List<SKMRoleAssignment> parent)
        {
            // Assignments without a member are dropped. Members are keyed by login name, or by
            // name when the login is null, ignoring case, and of duplicates only the first is
            // kept.
            Func<List<SKMRoleAssignment>, Dictionary<string, SKMRoleAssignment>> byLogin = list => (list ?? new List<SKMRoleAssignment>())
                .Where(a => a.Member != null)
                .GroupBy(a => a.Member.LoginName ?? a.Member.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            var siteByLogin = byLogin(site);
            var parentByLogin = byLogin(parent);
            var result = new List<InheritanceCheckItem>();
            // The union ignores case, so a principal found on one side only still gets a row, with
            // its other side empty.
            foreach (var login in siteByLogin.Keys.Union(parentByLogin.Keys, StringComparer.OrdinalIgnoreCase))
            {
                siteByLogin.TryGetValue(login, out var siteAssignment);
                parentByLogin.TryGetValue(login, out var parentAssignment);
                var siteLevels = Levels(siteAssignment);
                var parentLevels = Levels(parentAssignment);
                DifferentAccessLevel level;
                // Levels are sorted, so their order does not matter. Example: site [Read] and
                // parent [Contribute, Read] are not equal, and Read is not beyond the parent's
                // levels, so the row is WRTParent. Site [Full Control] and parent [Read] give
                // WRTChild. A principal found only on the parent has no site levels and is
                // WRTParent; one found only on the site is WRTChild.
                if (siteLevels.SequenceEqual(parentLevels, StringComparer.OrdinalIgnoreCase))
                    level = DifferentAccessLevel.Common;
                else if (!siteLevels.Except(parentLevels, StringComparer.OrdinalIgnoreCase).Any())
                    level = DifferentAccessLevel.WRTParent;
                else
                    level = DifferentAccessLevel.WRTChild;
                // When both sides hold the principal, the site's member supplies the name.
                var member = (siteAssignment ?? parentAssignment).Member;
                result.Add(new InheritanceCheckItem
                {
                    PrincipalName = member.Name,
                    LoginName = member.LoginName,
                    SiteLevels = string.Join(", ", siteLevels),
                    ParentLevels = string.Join(", ", parentLevels),
                    DifferentAccessLevel = level
                });
            }
            return result.OrderBy(i => i.PrincipalName).ToList();
        }

        private static List<string> Levels(SKMRoleAssignment assignment)
        {
            // A missing side or a null role list counts as no levels. Levels that differ only in
            // case collapse to one.
            return (assignment?.RoleDefinitions ?? new List<string>()).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(l => l).ToList();
        }

        private void Filter()
        {
            // A new collection each time, so the bound grid is replaced rather than edited in
            // place.
            Items = new BindableCollection<InheritanceCheckItem>(ShowOnlyDifferences ? _allItems.Where(i => i.DifferentAccessLevel != DifferentAccessLevel.Common) : _allItems);
        }
    }
}
