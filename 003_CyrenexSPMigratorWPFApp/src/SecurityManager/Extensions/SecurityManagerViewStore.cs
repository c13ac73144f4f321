/*
 * Keeps saved data grid view layouts on disk, one serialized file per grid selected through
 * GetFileName, each file holding a list of keyed entries with a default view id and the views
 * themselves. Every write reads the whole list, changes it in memory, then serializes and saves
 * the full list back, so a change replaces the file's earlier contents. Views can be added or
 * replaced, built-in views can be flagged as soft deleted instead of removed, and user views can
 * be deleted. GetSavedDaatGridViews reads an entry back by its key.
 */
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Extensions
{
    public class SecurityManagerViewStore
    {
        /// <summary>
        /// Adds or replaces one view in the grid's file and adjusts the stored default view id; any
        /// exception is caught and discarded, so callers get no signal that the save failed.
        /// </summary>
        public static void SaveDataGridView(DataGridView gridView, GridViewFor gridViewFor, Guid defaultViewId = default(Guid), bool canUpdateBuiltInView = false)
        {
            try
            {
                // The store folder must exist before SaveData writes a file inside it.
                CreateFolder(SKConstant.SecurityManagerStore);

                List<SMDataGridViewInfo> dataGridViewInfoList = new List<SMDataGridViewInfo>();
                var fileName = GetFileName(gridViewFor);
                if (File.Exists(fileName))
                {
                    dataGridViewInfoList = SerializationHelper.Deserialize<SMDataGridViewInfo>(fileName);
                    var dataGridviewInfo = dataGridViewInfoList.FirstOrDefault(s => s.Key.EqualInvariant(gridViewFor.ToString()));
                    if (dataGridviewInfo != null)
                    {
                        // A non-empty id always becomes the new default. An empty id clears the
                        // default only when this view is the current default: stored default A,
                        // saving view A with empty id sets it to empty, while saving view B with
                        // empty id leaves A.
                        if (defaultViewId != Guid.Empty || (dataGridviewInfo.DefaultViewId == gridView.ViewId && defaultViewId == Guid.Empty))
                        {
                            dataGridviewInfo.DefaultViewId = defaultViewId;
                        }
                        // The flag limits the search to built-in or to user views, so a user view
                        // that shares an id with a built-in one never replaces it unless the flag
                        // is set.
                        var index = canUpdateBuiltInView ? dataGridviewInfo.DataGridViews.FindIndex(s => s.ViewId == gridView.ViewId && s.IsBuiltInView) : dataGridviewInfo.DataGridViews.FindIndex(s => s.ViewId == gridView.ViewId && !s.IsBuiltInView);
                        if (index == -1)
                        {
                            dataGridviewInfo.DataGridViews.Add(gridView);
                        }
                        else
                        {
                            // Removing and inserting at the same index replaces the view without
                            // changing its place in the list.
                            dataGridviewInfo.DataGridViews.RemoveAt(index);
                            dataGridviewInfo.DataGridViews.Insert(index, gridView);
                        }
                    }
                    else
                    {
                        // The file exists but has no entry for this grid, so a new one is started
                        // with this view as its only member.
                        dataGridViewInfoList.Add(new SMDataGridViewInfo()
                        {
                            Key = gridViewFor.ToString(),
                            DefaultViewId = defaultViewId,
                            DataGridViews = new List<DataGridView>() { gridView }
                        });
                    }
                }
                else
                {
                    dataGridViewInfoList.Add(new SMDataGridViewInfo()
                    {
                        Key = gridViewFor.ToString(),
                        DefaultViewId = defaultViewId,
                        DataGridViews = new List<DataGridView>() { gridView }
                    });
                }
                IOHelper.SaveData(fileName, SerializationHelper.Serialize(dataGridViewInfoList));
            }
            catch (Exception)
            {
              
            }
        }

        /// <summary>
        /// Marks a built-in view as soft deleted and writes the list back, keeping the view in the
        /// file at its original position. The entry is taken as the file's first one, without
        /// comparing keys.
        /// </summary>
        public static void UpdateBuiltInView(Guid viewId, GridViewFor gridViewFor)
        {
            try
            {
                CreateFolder(SKConstant.SecurityManagerStore);

                List<SMDataGridViewInfo> dataGridViewInfoList = new List<SMDataGridViewInfo>();
                var fileName = GetFileName(gridViewFor);
                if (File.Exists(fileName))
                {
                    dataGridViewInfoList = SerializationHelper.Deserialize<SMDataGridViewInfo>(fileName);
                    // FirstOrDefault without a predicate picks whichever entry was deserialized
                    // first.
                    var dataGridviewInfo = dataGridViewInfoList.FirstOrDefault();

                    if (dataGridviewInfo != null)
                    {
                        var dataGridView = dataGridviewInfo.DataGridViews.FirstOrDefault(view => view.IsBuiltInView && view.ViewId == viewId);
                        dataGridView.IsSoftDeleted = true;
                        var index = dataGridviewInfo.DataGridViews.IndexOf(dataGridView);
                        dataGridviewInfo.DataGridViews.RemoveAt(index);
                        dataGridviewInfo.DataGridViews.Insert(index, dataGridView);

                        IOHelper.SaveData(fileName, SerializationHelper.Serialize(dataGridViewInfoList));
                    }

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes one view and clears the default if it pointed at that view; unlike the other
        /// writers, it has no try block, so exceptions reach the caller.
        /// </summary>
        public static void DeleteDatagridView(DataGridView gridView, GridViewFor gridViewFor, Guid defaultViewId)
        {
            List<SMDataGridViewInfo> dataGridViewInfoList = new List<SMDataGridViewInfo>();
            var fileName = GetFileName(gridViewFor);
            if (File.Exists(fileName))
            {
                dataGridViewInfoList = SerializationHelper.Deserialize<SMDataGridViewInfo>(fileName);
                var dataGridviewInfo = dataGridViewInfoList.FirstOrDefault(s => s.Key.EqualInvariant(gridViewFor.ToString()));
                if (dataGridviewInfo != null)
                {
                    if (dataGridviewInfo.DefaultViewId == gridView.ViewId)
                    {
                        dataGridviewInfo.DefaultViewId = Guid.Empty;
                    }
                    // The match needs the same built-in flag and excludes soft deleted views; when
                    // nothing matches, List.Remove gets null and returns false without changing
                    // the list.
                    dataGridviewInfo.DataGridViews.Remove(dataGridviewInfo.DataGridViews.FirstOrDefault(s => s.ViewId == gridView.ViewId && s.IsBuiltInView == gridView.IsBuiltInView && !s.IsSoftDeleted));
                }
            }
            // Runs even when the file did not exist, in which case an empty list is serialized and
            // saved.
            IOHelper.SaveData(fileName, SerializationHelper.Serialize(dataGridViewInfoList));
        }

        /// <summary>
        /// Looks the key up with ordinal string equality and returns default for T when
        /// deserialization yields null or no entry matches.
        /// </summary>
        public static T GetSavedDaatGridViews<T>(string fileName, string key) where T : IKeyedObject
        {
            var groupInfo = SerializationHelper.Deserialize<T>(fileName);
            if (groupInfo != null)
                return groupInfo.FirstOrDefault(u => u.Key == key);
            else
                return default;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders of the given path.
        /// </summary>
        private static void CreateFolder(string fileName)
        {
            if (!Directory.Exists(fileName))
                Directory.CreateDirectory(fileName);
        }

        /// <summary>
        /// Maps each grid to its own file so views for different grids stay separate; any value not
        /// listed falls back to the share links file.
        /// </summary>
        private static string GetFileName(GridViewFor gridViewFor)
        {
            switch (gridViewFor)
            {
                case GridViewFor.ShareLinks:
                    return SKConstant.ShareLinksGridViewFilePath;
                case GridViewFor.AuditReports:
                    return SKConstant.AuditReportsGridViewFilePath;
                case GridViewFor.CheckPermssions:
                    return SKConstant.CheckPermssionsGridViewFilePath;
                case GridViewFor.ExternalUsers:
                    return SKConstant.ExternalUsersGridViewFilePath;
                case GridViewFor.Administrators:
                    return SKConstant.AdministratorsGridViewFilePath;
                case GridViewFor.DeadAccounts:
                    return SKConstant.DeadAccountsGridViewFilePath;
                case GridViewFor.UserManagement:
                    return SKConstant.UserManagementGridViewFilePath;
                case GridViewFor.ManageGroups:
                    return SKConstant.ManageGroupsGridViewFilePath;
                case GridViewFor.AccessRequests:
                    return SKConstant.AccessRequestsGridViewFilePath;
                case GridViewFor.PermissionsLevels:
                    return SKConstant.PermissionsLevelsGridViewFilePath;
                case GridViewFor.UniquePermissions:
                    return SKConstant.UniquePermissionsGridViewFilePath;
                case GridViewFor.ExternalUserPermissions:
                    return SKConstant.ExternalUserPermissionsGridViewFilePath;
                case GridViewFor.UserMemberships:
                    return SKConstant.UserMembershipsGridViewFilePath;
                default:
                    return SKConstant.ShareLinksGridViewFilePath;
            }
        }
    }
}
