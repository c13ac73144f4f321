/*
 * Starts a migration from the workflow explorers once the user picks an action. It first checks
 * disk space, then fills MigrationConfig with people, permission and site template mappings,
 * taking in-memory values or falling back to saved ones. Only when both explorers exist and no
 * migration is running does it look up the target's accessible parent webs. It then either blocks
 * unsupported workflows or opens the list copy options dialog.
 */
using AutoMapper;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Core;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using NormeZo;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Security;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// MigrateViewModel for MigrateView
    /// </summary>
    public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>, IHandle<CloseDialogMessage>,
        IHandle<ExportToExcelMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        #region Commands

        /// <summary>
        /// Migrate command
        /// </summary>
        /// <param name="actionType"></param>
        public async Task ActionCommand(ActionType actionType)
        {
            // This check sits outside the try block, so returning here leaves IsBusy unchanged.
            if(!await CheckAndShowLowDiskSpaceWarningDialog())
            {
                return;
            }
            try
            {
                // A null mapping is read from the saved store; a non-null one, even if empty, is
                // used as is.
                var people = PeopleOrGroupMappings;
                if (people == null)
                    people = await GetSavedPeopleOrGroupMappings();
                MigrationConfig.PeopleOrGroupMappings = people;
                var permission = PermisssionLevelMappings;
                if (permission == null)
                    permission = await GetSavedPermissionLevelMappings();
                MigrationConfig.PermisssionLevelMappings = permission;
                MigrationConfig.SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();
                // A busy view still proceeds when isDragFromSource is set, so a drag started from
                // the source can start work.
                if ((SourceWorkflowExplorer != null && TargetWorkflowExplorer != null) && 
                    !IsMigrationInProgress && (!IsBusy || isDragFromSource))
                {
                    IsBusy = true;
                    ActionType = actionType;
                    // Only SharePoint 2013 Designer workflows are collected, for the version check
                    // below.
                    var list = SourceWorkflowExplorer.SelectedItems.Where(w => w.PlatformType == WorkflowPlatformType.SharePoint2013Designer).ToList();
                    // Task.Run keeps the UI thread free during the lookup, which happens before
                    // the version check and so runs even when the info dialog is shown instead.
                    var parentwebs = await Task.Run(() => SPContentFactory(TargetConnection, TargetWorkflowExplorer.SiteUrl, MigrationBaseFactory).GetAccessibleParentWebs());
                    // For example, a 2010 target with one such workflow selected gets the info
                    // dialog and no migration.
                    if (TargetWorkflowExplorer.CurrentSharePointVersion == SharePointVersion.SharePoint2010 && list?.Count > 0)
                    {
                        var vm = new ConfirmDialogViewModel(Constant.Info, $"SharePoint Version 2010 doesn't support SharePoint 2013 Designer workflows", Constant.Ok);
                        await DialogManager.ShowModalPopup(vm, this);
                    }
                    else
                    {
                        // Action types other than Migrate do nothing more in this method.
                        if (ActionType == ActionType.Migrate)
                        {
                            // Both web infos are set before the options dialog opens.
                            MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceWorkflowExplorer.WebId);
                            MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetWorkflowExplorer.WebId);
                            await ViewListCopyOptionsDialog(parentwebs, false, true, string.Empty, string.Empty, TargetWorkflowExplorer.SiteUrl, string.Empty, ListCopyOptionsFor.Site, SourceWorkflowExplorer.SiteUrl);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The finally block clears IsBusy on every path through
                // the try, including when the guard fails.
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally { IsBusy = false; }
        }
        #endregion

    }
}
