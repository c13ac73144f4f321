/*
 * Seeds the built-in grid views into their files, reads them back and repeats the filter dialog's
 * steps for editing a built-in view: the view is flagged as a clone, the built-in entry is
 * soft-deleted by id, then the clone is saved. Both tests go through the store's static file
 * paths, so each deletes its file first.
 */
using System;
using System.IO;
using System.Linq;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Extensions;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Models;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.SecurityManager
{
    /// <summary>
    /// The saved grid views: the built-in ones the bootstrapper seeds, and what the filter dialog
    /// saves when a built-in view is edited (the built-in one is soft-deleted, the edited clone kept).
    /// </summary>
    public class SavedGridViewTests
    {
        [Fact]
        public void BuiltInViewsAreSeededAndAnEditedOneIsKeptAsTheDefaultClone()
        {
            var file = SKConstant.ManageGroupsGridViewFilePath;
            // Removing the file lets Initialize seed it fresh, so nothing saved by an earlier run
            // reaches the asserts.
            File.Delete(file);
            SMDataGridViewBootstrapper.Initialize();
            var info = SecurityManagerViewStore.GetSavedDaatGridViews<SMDataGridViewInfo>(file, nameof(GridViewFor.ManageGroups));
            // Three of the Manage Groups views are seeded as built-in.
            Assert.Equal(3, info.DataGridViews.Count(v => v.IsBuiltInView));
            var owners = info.DataGridViews.Single(v => v.ViewId == Constant.ManageOnlyGroupOwnersId);
            Assert.Equal(FilterOperator.Equals, owners.Filters.Single().FilterValue.FilterOperator);

            // DataGridFilterDialogViewModel.CreateOrUpdateView on a built-in view ticked as default.
            owners.ViewName = "Mine";
            // The clone keeps the built-in view's ViewId, so afterwards the file holds two entries
            // with that id, told apart only by IsBuiltInView.
            owners.IsBuiltInViewCloned = true;
            owners.IsBuiltInView = false;
            // The built-in entry is soft-deleted before the clone is saved under the same id.
            SecurityManagerViewStore.UpdateBuiltInView(owners.ViewId, GridViewFor.ManageGroups);
            // The view's own id as the fourth argument is read back below as the file's
            // DefaultViewId.
            SecurityManagerViewStore.SaveDataGridView(owners, GridViewFor.ManageGroups, owners.ViewId, false);

            info = SecurityManagerViewStore.GetSavedDaatGridViews<SMDataGridViewInfo>(file, nameof(GridViewFor.ManageGroups));
            Assert.Equal(owners.ViewId, info.DefaultViewId);
            Assert.True(info.DataGridViews.Single(v => v.IsBuiltInView && v.ViewId == owners.ViewId).IsSoftDeleted);
            Assert.Equal("Mine", info.DataGridViews.Single(v => !v.IsBuiltInView && v.ViewId == owners.ViewId).ViewName);
        }

        [Fact]
        public void EditingTheInheritingPermissionsViewLeavesTheUniquePermissionsViewShown()
        {
            var file = SKConstant.CheckPermssionsGridViewFilePath;
            File.Delete(file);
            SMDataGridViewBootstrapper.Initialize();
            var info = SecurityManagerViewStore.GetSavedDaatGridViews<SMDataGridViewInfo>(file, nameof(GridViewFor.CheckPermssions));
            var inheriting = info.DataGridViews.Single(v => v.ViewName == "Show inheriting permissions only");

            // DataGridFilterDialogViewModel.CreateOrUpdateView on that built-in view.
            inheriting.IsBuiltInViewCloned = true;
            inheriting.IsBuiltInView = false;
            // Soft-deleting by this view's id must leave the other built-in Check Permissions
            // views as they are.
            SecurityManagerViewStore.UpdateBuiltInView(inheriting.ViewId, GridViewFor.CheckPermssions);
            SecurityManagerViewStore.SaveDataGridView(inheriting, GridViewFor.CheckPermssions, Guid.Empty, false);

            info = SecurityManagerViewStore.GetSavedDaatGridViews<SMDataGridViewInfo>(file, nameof(GridViewFor.CheckPermssions));
            // The sibling built-in view stays shown, so the edit reached only the inheriting view.
            Assert.False(info.DataGridViews.Single(v => v.ViewName == "Show unique permissions only").IsSoftDeleted);
            Assert.True(info.DataGridViews.Single(v => v.IsBuiltInView && v.ViewName == "Show inheriting permissions only").IsSoftDeleted);
        }
    }
}
