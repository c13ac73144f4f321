using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Copies webs as sub-sites of the run's destination web: the web (created with the source's
    /// name and title, or reused), its lists through the list migrator, then its own sub-sites.
    /// The copy options (the run template's ListCopyOption) hold: a single web takes the URL name
    /// and title given for it, lists and libraries are copied unless CanMigrateListAndLibraries is
    /// off, sub-sites unless IsSubsites is off.
    /// </summary>
    public class SKWebMigrator : SKMigratorBase, ISKWebMigrator
    {
        public SKWebMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartWebMigration(List<Resource> sourceWebs)
        {
            return StartWebMigration((sourceWebs ?? new List<Resource>()).Select(r => r.SiteUrl ?? r.Url).ToList());
        }

        public async Task<List<SKModels.SharePoint.SKWeb>> GetWebsByUrl(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<string> webUrls)
        {
            var webs = new List<SKModels.SharePoint.SKWeb>();
            using (var webHelper = MigrationBaseFactory.GetInstance<Contracts.Helper.ISKWebHelper>())
            {
                foreach (var url in webUrls ?? new List<string>())
                {
                    var web = await webHelper.GetWebByUrl(connection, url);
                    if (web != null)
                        webs.Add(web);
                }
            }
            return webs;
        }

        public async Task StartWebMigration(List<string> sourceWebUrls)
        {
            try
            {
                var config = OMigrationConfigPackage;
                string destParentUrl = config.CurrentDestinationWeb.SiteUrl.TrimEnd('/');
                var option = config.Template?.ListCopyOption;
                // One web copied on its own takes the URL name and title its options give (else its own).
                bool single = option?.IsSingleList == true && sourceWebUrls?.Count == 1;
                foreach (var url in sourceWebUrls ?? new List<string>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    var source = SharePointServer.At(url).FindWeb(url);
                    if (source == null)
                    {
                        config.Logger?.LogError($"StartWebMigration: the web '{url}' no longer exists");
                        continue;
                    }
                    string name = single && !string.IsNullOrWhiteSpace(option.SourceWebUrlName) ? option.SourceWebUrlName.Trim() : Leaf(source);
                    await CopyWeb(source, destParentUrl + "/" + name, true, single && !string.IsNullOrWhiteSpace(option.Title) ? option.Title.Trim() : null);
                }
            }
            catch (Exception ex)
            {
                NotifyRunFailed(OMigrationConfigPackage, "Copying sites", ex);
                throw;
            }
        }

        /// <summary>
        /// Copies the source web to destWebUrl: the web is created there when missing (an existing
        /// one is reused, or skipped when the site-object rule says Skip and reportWeb is set),
        /// then its lists and sub-sites are copied into it. A new web takes the title given, else
        /// the source's. Returns whether the web was copied.
        /// </summary>
        internal async Task<bool> CopyWeb(SPWeb source, string destWebUrl, bool reportWeb, string title = null)
        {
            var config = OMigrationConfigPackage;
            var destServer = SharePointServer.At(destWebUrl);
            var row = MigrationHelper.CreateItemDetails(source.Title, "Web", SharePointSiteObject.Web, config, source.Url, destWebUrl,
                sourceObjectId: source.Id, sourceObjectPath: source.Url, destinationObjectPath: destWebUrl);
            if (reportWeb)
                config.NotifyItemTransferred(row);
            var savedSource = config.CurrentSourceWeb;
            var savedDest = config.CurrentDestinationWeb;
            try
            {
                var dest = destServer.FindWeb(destWebUrl);
                if (dest != null && reportWeb && config.Template?.SilentModeActionBehaviour?.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.Skip
                    && !ReferenceEquals(dest, destServer.Webs[0]))
                {
                    MigrationHelper.ItemSkipInitializer(source.Title, SharePointSiteObject.Web, savedDest?.SiteName, row);
                    return false;
                }
                if (dest == null)
                {
                    dest = destServer.AddWeb(destWebUrl, title ?? source.Title);
                    row.Action = MigrateAction.ADD;
                }
                else
                    row.Action = MigrateAction.UPDATE;
                row.DestinationPath = dest.Url;

                // The lists and sub-sites are copied with the run's webs pointed at this pair.
                config.CurrentSourceWeb = new SKWebInfo(source.Url, source.Title, source.Id.ToString());
                config.CurrentDestinationWeb = new SKWebInfo(dest.Url, dest.Title, dest.Id.ToString());
                List<Resource> lists;
                List<SPWeb> subWebs;
                lock (source.Server.SyncRoot)
                {
                    lists = source.Lists.Select(l => new Resource(l.IsLibrary ? SharePointSiteObject.Library : SharePointSiteObject.List)
                        { ID = l.Id.ToString(), Name = l.Title, SiteUrl = source.Url }).ToList();
                    subWebs = source.Server.Webs.Where(w => w != source && w.ParentWeb == source).ToList();
                }
                var option = config.Template?.ListCopyOption;
                // The lists keep their own titles and URLs: a single web's title is not a single list's.
                bool single = option?.IsSingleList == true;
                if (option?.CanMigrateListAndLibraries != false)
                    try
                    {
                        if (single)
                            option.IsSingleList = false;
                        using (var listMigrator = MigrationBaseFactory.GetInstance<ISKListMigrator>())
                            await listMigrator.StartListMigration(lists);
                    }
                    finally
                    {
                        if (single)
                            option.IsSingleList = true;
                    }
                if (option?.IsSubsites == false)
                    subWebs.Clear();
                foreach (var subWeb in subWebs)
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    await CopyWeb(subWeb, dest.Url + "/" + Leaf(subWeb), true);
                }
                MigrationHelper.ItemSuccessInitializer(row);
                return true;
            }
            catch (OperationCanceledException)
            {
                MigrationHelper.ItemAbortStatusInitializer(row);
                throw;
            }
            catch (Exception ex)
            {
                config.Logger?.LogException(ex, $"CopyWeb: While copying the web '{source.Url}', following exception occurred: ");
                MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                return false;
            }
            finally
            {
                config.CurrentSourceWeb = savedSource;
                config.CurrentDestinationWeb = savedDest;
                if (reportWeb)
                    config.NotifyItemTransferred(row, SaveMode.Append);
            }
        }

        /// <summary>The last segment of the web's URL (its name in its parent).</summary>
        internal static string Leaf(SPWeb web)
        {
            string path = web.ServerRelativeUrl.TrimEnd('/');
            return path.Length == 0 ? web.Title : path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}
