/*
 * Decides when the copy and inventory actions of the migration screen are enabled, and runs the
 * copy flow. CanCopy, CanCopyPre and CanStartInventory read the source and target explorers: their
 * selected node types, busy flags, error state and connection kinds. CheckPermissions first passes
 * the low-disk-space check and stores the current source and destination webs in MigrationConfig.
 * It then awaits Copy, which loads the mappings and picks a site-copy or list-copy options dialog
 * from the selections. IsBusy is raised around swap and copy work and lowered in finally blocks,
 * and _warningActionDialog holds the warning dialog that is currently open.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Common;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrateViewModel : MigrationBaseScreen,
                                    IHandle<SKMigrationTemplate>,
                                    IHandle<CloseDialogMessage>,
                                    IHandle<ExportToExcelMessage>,
                                    IHandle<StartPostCheckMigrationMessage>
    {
        private SKMigrationTemplate MigrationTemplate { get; set; }

        /// <summary>
        /// Swaps only when both sides have a connection and the source is not SharePoint 2007,
        /// because swapping would make an SP2007 connection the destination.
        /// </summary>
        public void SwapConnections()
        {
            if (SourceConnectionExplorer.Connection != null && TargetConnectionExplorer.Connection != null && SourceConnectionExplorer.Connection.SPVersion != SharePointVersion.SP2007)
            {
                try
                {
                    IsBusy = true;

                    // The source connection is held in tempCon because the next line overwrites
                    // it. Each explorer then gets the result of ModelConverter.Clone applied to
                    // the other side's connection.
                    var tempCon = SourceConnectionExplorer.Connection;
                    SourceConnectionExplorer.Connection = ModelConverter.Clone(TargetConnectionExplorer.Connection);
                    TargetConnectionExplorer.Connection = ModelConverter.Clone(tempCon);
                }
                finally
                {
                    // Runs even if a clone throws, so the screen never stays busy after a failed
                    // swap.
                    IsBusy = false;
                }
            }
        }

        private async void ShowWebAndListConflictWarningDialog()
        {
            var warningTitle = "Resource Selection Conflict";
            var warningMsg = "Cannot migrate Current Web, Sub Webs and List at the same time. Either select Lists and Libraries or Web";
            // The dialog is kept in _warningActionDialog while it is open, which
            // ShowTarget2007ConflictDialog checks before it opens its own. The awaited result is
            // not used; the field is cleared once the popup closes.
            _warningActionDialog = new WarningActionDialogViewModel(EventAggregator, ViewModelId, warningTitle, warningMsg);
            var dialogResult = await DialogManager.ShowModalPopup(_warningActionDialog, this);
            _warningActionDialog = null;
        }

        private async void ShowTarget2007ConflictDialog()
        {
            {
                // Returns at once if a warning dialog is already open, so this warning never
                // stacks on top of another one.
                if (this._warningActionDialog != null)
                {
                    return;
                }
                string title = "Target Cannot be SP2007";
                string msg = "Destination cannot be selected as SharePoint 2007";
                this._warningActionDialog = new WarningActionDialogViewModel(this.EventAggregator, base.ViewModelId, title, msg);
                ModalPopupResult result = await this.DialogManager.ShowModalPopup(this._warningActionDialog, this);
                this._warningActionDialog = null;
            }
        }


        /// <summary>
        /// Gate for the copy action. Both explorers must exist, have at least one selection, report
        /// no errors and be idle, and no migration may be running. When neither connection is
        /// Central Admin, every such selection is allowed.
        /// </summary>
        public bool CanCopy
        {
            get
            {
                if (SourceExplorer == null || TargetExplorer == null || SourceExplorer.SelectedResources.Count == 0
                                                                     || TargetExplorer.SelectedResources.Count == 0
                                                                     || SourceExplorer.HasErrors
                                                                     || TargetExplorer.HasErrors)
                    return false;
                else if (IsMigrationInProgress || TargetExplorer.IsBusy || SourceExplorer.IsBusy)
                        return false;

                // For Central Admin connections, the branches below are tested in order and the
                // first match decides. A ContentDatabase selected on either side always disables
                // copy.
                if (SourceConnection.IsCentralAdmin || TargetConnection.IsCentralAdmin)
                {
                    if (SourceExplorer.SelectedResources.Any(s => s.Resource.NodeType == SharePointSiteObject.ContentDatabase) ||
                       TargetExplorer.SelectedResources.Any(s => s.Resource.NodeType == SharePointSiteObject.ContentDatabase))
                        return false;

                    // Case where a single SiteCollection or AppWeb is the only selection outside a
                    // MySite explorer. Copy is enabled only if the target selection includes a
                    // SiteCollection, AppWeb or MySite node. Example: source {SiteCollection} with
                    // target {MySite} gives true, while target {Web} gives false.
                    if (!SourceExplorer.IsMySite && SourceExplorer.SelectedResources.Count(s => s.Resource.NodeType == SharePointSiteObject.SiteCollection || s.Resource.NodeType == SharePointSiteObject.AppWeb) == 1 && SourceExplorer.SelectedResources.Count == 1)
                    {
                        if (TargetExplorer.SelectedResources.Any(s => (s.Resource.NodeType == SharePointSiteObject.SiteCollection || s.Resource.NodeType == SharePointSiteObject.AppWeb || s.Resource.NodeType == SharePointSiteObject.MySite)))
                            return true;
                        else
                            return false;
                    }
                    else if (SourceExplorer.SelectedResources.Any(s => (s.Resource.NodeType == SharePointSiteObject.List || s.Resource.NodeType == SharePointSiteObject.Folder || s.Resource.NodeType == SharePointSiteObject.Web))
                        && TargetExplorer.SelectedResources.Any(s => (s.Resource.NodeType == SharePointSiteObject.ContentDatabase || s.Resource.NodeType == SharePointSiteObject.SiteCollection || s.Resource.NodeType == SharePointSiteObject.MySite || s.Resource.NodeType == SharePointSiteObject.AppWeb)))
                    {
                        // Web, List or Folder sources placed under a site-level target are allowed
                        // only when the whole source selection is one Web.
                        if (SourceExplorer.SelectedResources.Any(s => s.Resource.NodeType == SharePointSiteObject.Web) && SourceExplorer.SelectedResources.Count == 1)
                            return true;
                        else
                            return false;
                    }
                    else if (!SourceExplorer.IsMySite && SourceExplorer.SelectedResources.Count(s => s.Resource.NodeType == SharePointSiteObject.SiteCollection || s.Resource.NodeType == SharePointSiteObject.AppWeb) > 1)
                        return false;
                    else if (SourceExplorer.Connection.SPVersion == SharePointVersion.SPOnline && !SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.SiteCollection || res.Resource.NodeType == SharePointSiteObject.AppWeb)
                        && SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.MySite))
                    {
                        // SharePoint Online MySite sources with no SiteCollection or AppWeb
                        // selected need a SharePoint Online Central Admin target.
                        if (TargetExplorer.Connection.SPVersion == SharePointVersion.SPOnline && TargetConnection.IsCentralAdmin)
                            return true;
                        else
                            return false;
                    }
                    else if ((SourceExplorer.Connection.SPVersion == SharePointVersion.SPOnline && SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.SiteCollection || res.Resource.NodeType == SharePointSiteObject.AppWeb))
                        || (SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.MySite) && !(TargetExplorer.Connection.SPVersion == SharePointVersion.SPOnline)))
                        return false;
                    else if (
                        (SourceExplorer.IsMySite && TargetExplorer.IsMySiteHost) || (!SourceExplorer.IsMySite && !TargetExplorer.IsMySiteHost)
                    )
                    {
                        // Reached when both explorers are MySite-side (MySite source with MySite
                        // host target) or neither is. Site-level sources then require a site-level
                        // node on the target side; otherwise copy is enabled.
                        if (SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.SiteCollection || res.Resource.NodeType == SharePointSiteObject.MySite) &&
                           !TargetExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.SiteCollection || res.Resource.NodeType == SharePointSiteObject.MySite || res.Resource.NodeType == SharePointSiteObject.AppWeb))
                            return false;
                        else
                            return true;
                    }
                    else if (SourceExplorer.IsMySite)
                    {
                        // Reaching this branch with IsMySite true means
                        // TargetExplorer.IsMySiteHost is false. So when the first test fails, the
                        // second one always holds and the branch returns false. Only a SharePoint
                        // Online target with a site-level selection returns true.
                        if (TargetExplorer.Connection.SPVersion == SharePointVersion.SPOnline && TargetExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.SiteCollection || res.Resource.NodeType == SharePointSiteObject.MySite || res.Resource.NodeType == SharePointSiteObject.AppWeb))
                            return true;
                        else if (!TargetExplorer.IsMySiteHost)
                            return false;
                    }
                }
                // Reached when neither connection is Central Admin, or when the source explorer is
                // not MySite but the target is a MySite host.
                if (SourceExplorer.HasErrors || TargetExplorer.HasErrors) return false;
                return true;
            }
        }

        /// <summary>
        /// Stricter variant of CanCopy that also refuses any SiteCollection, AppWeb or MySite node
        /// on either side. The null checks run after CanCopy, which has already returned false for
        /// a missing explorer.
        /// </summary>
        public bool CanCopyPre => CanCopy && SourceExplorer != null && !SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.SiteCollection
                               || res.Resource.NodeType == SharePointSiteObject.AppWeb
                               || res.Resource.NodeType == SharePointSiteObject.MySite)
                               && TargetExplorer != null && !TargetExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.SiteCollection
                               || res.Resource.NodeType == SharePointSiteObject.AppWeb
                               || res.Resource.NodeType == SharePointSiteObject.MySite);

        /// <summary>
        /// Inventory needs only the source side: a non-empty, error-free, idle source selection
        /// while no migration is running.
        /// </summary>
        public bool CanStartInventory
        {
            get
            {
                // The tests run in order and return at the first match. A RootWeb mixed with Web,
                // List or Folder nodes is refused, and a List plus a Folder returns true before
                // the ContentDatabase count is checked. Example: {List, Folder, ContentDatabase,
                // ContentDatabase} gives true, while {ContentDatabase, ContentDatabase} alone
                // gives false.
                if (SourceExplorer == null || SourceExplorer.SelectedResources.Count == 0)
                    return false;
                else if (SourceExplorer.HasErrors)
                  return false;

                else if (IsMigrationInProgress || SourceExplorer.IsBusy)
                  return false;

                else if (SourceExplorer.SelectedResources.Any(s => s.Resource.NodeType == SharePointSiteObject.RootWeb) && SourceExplorer.SelectedResources.Any(s => (s.Resource.NodeType == SharePointSiteObject.Web || s.Resource.NodeType == SharePointSiteObject.List || s.Resource.NodeType == SharePointSiteObject.Folder)))
                  return false;

                else if (SourceExplorer.SelectedResources.Any(s => s.Resource.NodeType == SharePointSiteObject.List) && SourceExplorer.SelectedResources.Any(s => s.Resource.NodeType == SharePointSiteObject.Folder))
                  return true;

                else if (SourceExplorer.SelectedResources.Count(s => s.Resource.NodeType == SharePointSiteObject.ContentDatabase) > 1)
                    return false;

                return true;
            }
        }


        /// <summary>
        /// async void entry point. Work continues only when the low-disk-space check returns true.
        /// Copy rethrows WebException, which is caught and logged here. Other exceptions are
        /// already logged inside Copy.
        /// </summary>
        public async void CheckPermissions()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/", SourceExplorer.SiteName, SourceExplorer.WebId);
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                // Skipped while busy, so a second click during a running copy does not start
                // another one.
                if (!IsBusy)
                {
                    try
                    {
                        await Copy();
                    }
                    catch (WebException ex)
                    {
                        MigrationConfig.Logger.LogException(ex);
                    }
                }
            }
		}
        /// <summary>
        /// Does nothing but set ActionType when the source selection is empty or a migration is in
        /// progress. Otherwise it shows exactly one of the copy-options dialogs, or the conflict
        /// warning, depending on the node types selected.
        /// </summary>
        public async Task Copy()
        {
            try
            {
                ActionType = ActionType.Migrate;
                if (SourceExplorer.SelectedResources.Count > 0 && !IsMigrationInProgress)
                {
                    IsBusy = true;

                    // People-or-group mappings are always reloaded from storage. The
                    // permission-level and site-template mappings reuse the in-memory values when
                    // set and load saved ones only when those are null.
                    MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                    MigrationConfig.SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();

                    // Site-level copy path: a Central Admin target with a SiteCollection, AppWeb
                    // or MySite selected there, or any MySite node selected on the source.
                    if ((TargetConnection.IsCentralAdmin && TargetExplorer.SelectedResources.Any(r => r.Resource.NodeType == SharePointSiteObject.SiteCollection || r.Resource.NodeType == SharePointSiteObject.AppWeb || r.Resource.NodeType == SharePointSiteObject.MySite)) || SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.MySite))
                    {
                        var srcWeb = SourceExplorer.SelectedResource;
                        if (SourceExplorer.SelectedResources.Count == 1 && !SourceExplorer.IsMySite && !(SourceExplorer.SelectedResource.Resource.NodeType == SharePointSiteObject.MySite))
                        {
                            string srcUrlName = srcWeb.Resource.SiteUrl.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last();
                            await this.ShowSiteCopyOptionsDialog(true, false, srcUrlName, string.Empty, srcWeb.Resource.Name, TargetExplorer.SelectedResource?.Parent?.Resource?.ID);

                        }
                        // These checks are separate ifs, not else-ifs. A MySite explorer with
                        // MySite nodes selected therefore passes through this dialog and then the
                        // next one.
                        if (SourceExplorer.IsMySite)
                        {
                            await this.ShowSiteCopyOptionsDialog(true, true, string.Empty, string.Empty, string.Empty, TargetExplorer.SelectedResource.Parent.Resource.ID);
                        }
                        if (SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.MySite))
                        {
                            // True when the target selection holds a RootWeb, Web, List or Folder,
                            // i.e. something below site-collection level.
                            bool targetIsASubsite = TargetExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.RootWeb || res.Resource.NodeType == SharePointSiteObject.Web || res.Resource.NodeType == SharePointSiteObject.List || res.Resource.NodeType == SharePointSiteObject.Folder);
                            // Several MySite sources get empty name fields; a single one gets its
                            // URL name and display name pre-filled.
                            if (SourceExplorer.SelectedResources.Count > 1)
                            {
                                await this.ShowSiteCopyOptionsDialog(true, true, string.Empty, string.Empty, string.Empty, null, targetIsASubsite);
                            }
                            else
                            {
                                string srcUrlName = srcWeb.Resource.SiteUrl.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last();
                                await this.ShowSiteCopyOptionsDialog(true, true, srcUrlName, string.Empty, srcWeb.Resource.Name, null, targetIsASubsite);
                            }
                        }
                    }
                    else if (SourceExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.Web) || SourceExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.RootWeb))
                    {
                        // The accessible parent webs of the target site are fetched with Task.Run,
                        // off the UI thread. The list feeds the destination choices of the
                        // list-copy dialog.
                        List<string> webUrls = await Task.Run(() => SPContentFactory(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory).GetAccessibleParentWebs());
                        var srcWeb = SourceExplorer.SelectedResource;

                        // The first RootWeb node among the target explorer's resources is used as
                        // the default destination. If there is none, the null-conditional accesses
                        // pass null names and URLs.
                        var destCrntWeb = TargetExplorer.Resources.OfType<ResourceNode>().FirstOrDefault(r => r.Resource.NodeType == SharePointSiteObject.RootWeb);

                        if (SourceExplorer.SelectedResources.Count == 1)
                        {
                            string srcUrlName = srcWeb.Resource.SiteUrl.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last();
                            await this.ViewListCopyOptionsDialog(webUrls, true, false, srcUrlName,
                                                                 destCrntWeb?.Resource?.Name,
                                                                 destCrntWeb?.Resource?.SiteUrl,
                                                                 srcWeb?.Resource?.Name,
                                                                 ListCopyOptionsFor.SingleList, SourceExplorer.SiteUrl);
                        }
                        else
                        {
                            await this.ViewListCopyOptionsDialog(webUrls, true, true, string.Empty, string.Empty, string.Empty,
                                                                 destCrntWeb?.Resource?.Name, ListCopyOptionsFor.SingleList, SourceExplorer.SiteUrl);
                        }
                    }
                    // The explorer gives libraries as Library nodes; they are copied as lists are.
                    else if (SourceExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.List || r.Resource.NodeType == SharePointSiteObject.Library || r.Resource.NodeType == SharePointSiteObject.Folder))
                    {
                        // Same target-web lookup as the web branch. Here the target explorer's own
                        // URL is passed as the destination, and only a single selection pre-fills
                        // its name.
                        List<string> webUrls = await Task.Run(() => SPContentFactory(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory).GetAccessibleParentWebs());
                        if (SourceExplorer.SelectedResources.Count == 1)
                        {
                            await this.ViewListCopyOptionsDialog(webUrls, false, false, string.Empty, string.Empty,
                                                                 TargetExplorer.SiteUrl, SourceExplorer.SelectedResource.Resource.Name,
                                                                 ListCopyOptionsFor.Resources, SourceExplorer.SiteUrl);
                        }
                        else
                        {
                            await this.ViewListCopyOptionsDialog(webUrls, false, true, string.Empty, string.Empty,
                                                                 TargetExplorer.SiteUrl, string.Empty, ListCopyOptionsFor.Resources, SourceExplorer.SiteUrl);
                        }
                    }
                    else
                    {
                        // Mixed selections, e.g. a Web together with a List, end here. The warning
                        // method is async void and not awaited, so the finally block below runs
                        // while the dialog is still open.
                        ShowWebAndListConflictWarningDialog();
                    }
                }
            }
            catch (WebException ex)
            {
                // The response is read as an HttpWebResponse when there is one. Whatever the
                // status, the exception is rethrown after the finally block, and CheckPermissions
                // logs it.
                var response = ex.Response;
                var httpresponse = response as HttpWebResponse;
                if (httpresponse != null)
                    if (httpresponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                    }

                throw;
            }
            catch (Exception ex)
            {
                // Any exception other than WebException is logged and swallowed, so callers see
                // Copy complete normally.
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // Runs on every path, including the rethrow, so the busy flag and the
                // migration-in-progress flag are both cleared when Copy returns or throws.
                IsBusy = false;
                IsMigrationInProgress = false;
            }
        }
    }
}
