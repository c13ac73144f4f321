/*
 * Copies chosen lists from the run's current source web into its current destination web, taking
 * the run's settings from OMigrationConfigPackage. List ids or resources are resolved to source
 * lists, and each one goes through MigrateList in turn. The list connector creates or reuses the
 * destination list; then permissions, missing columns and content types are added, and the items
 * go to the content migrator. ScheduleListMigration changes the shared list copy options for one
 * list at a time and restores them afterwards. Source collections are read under the server's
 * SyncRoot and copied into lists before any await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Copies lists of the run's source web into its destination web: the list itself (created,
    /// or reused, by the list connector), its own permissions when chosen, the columns the destination
    /// lacks (column connector), then every item (content migrator).
    /// </summary>
    public class SKListMigrator : SKMigratorBase, ISKListMigrator
    {
        public SKListMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// An id that parses as a GUID is looked up by id, and anything else by URL. Lists not
        /// found are logged and left out; the rest are passed on as resources typed Library or
        /// List.
        /// </summary>
        public Task StartListMigration(List<string> sourceListIds)
        {
            var web = SourceWeb();
            var resources = new List<Resource>();
            foreach (var id in sourceListIds ?? new List<string>())
            {
                var list = Guid.TryParse(id, out var guid) ? web.GetListById(guid) : web.GetListByUrl(id);
                if (list == null)
                    OMigrationConfigPackage.Logger?.LogError($"StartListMigration: the list '{id}' no longer exists at {web.Url}");
                else
                    resources.Add(new Resource(list.IsLibrary ? SharePointSiteObject.Library : SharePointSiteObject.List)
                        { ID = list.Id.ToString(), Name = list.Title, SiteUrl = web.Url, Url = SharePointRequest.ToModel(list).Url });
            }
            // The resource overload resolves each list again, so a list removed in between is
            // logged there and skipped.
            return StartListMigration(resources);
        }

        public async Task ScheduleListMigration(List<string> sourceListIds)
        {
            // A scheduled job carries each list's new name in AdditionalListInfos; the list connector
            // takes a rename as a single-list copy (IsSingleList, Title; an empty ListUrl keeps the source URL).
            var option = OMigrationConfigPackage.Template?.ListCopyOption;
            // Only entries with a non-blank RenameAs count. With none, all lists run in one call
            // with the options as they are.
            var renames = option?.AdditionalListInfos?.Where(a => !string.IsNullOrWhiteSpace(a.RenameAs)).ToList();
            if (renames == null || renames.Count == 0)
            {
                await StartListMigration(sourceListIds);
                return;
            }
            // The options object is shared by the run, so its three fields are saved here and
            // restored in the finally block, even when a copy throws or is cancelled.
            var (isSingle, title, url) = (option.IsSingleList, option.Title, option.ListUrl);
            try
            {
                foreach (var id in sourceListIds ?? new List<string>())
                {
                    // Ids are matched against ListId's string form without regard to case, and
                    // each list is copied on its own. For ids A and B with B renamed "Sales", A
                    // runs with the saved settings and B with IsSingleList true, Title "Sales" and
                    // ListUrl null.
                    var rename = renames.FirstOrDefault(a => string.Equals(a.ListId.ToString(), id, StringComparison.OrdinalIgnoreCase));
                    (option.IsSingleList, option.Title, option.ListUrl) = rename == null ? (isSingle, title, url) : (true, rename.RenameAs.Trim(), null);
                    await StartListMigration(new List<string> { id });
                }
            }
            finally
            {
                (option.IsSingleList, option.Title, option.ListUrl) = (isSingle, title, url);
            }
        }

        public async Task StartListMigration(List<Resource> sourceLists)
        {
            var config = OMigrationConfigPackage;
            // Trailing slashes are trimmed once here, so every list of the run gets the same base
            // URLs.
            string srcSiteUrl = config.CurrentSourceWeb.SiteUrl.TrimEnd('/');
            string destSiteUrl = config.CurrentDestinationWeb.SiteUrl.TrimEnd('/');
            var web = SourceWeb();
            foreach (var resource in sourceLists ?? new List<Resource>())
            {
                // Cancellation is checked between lists. It throws out of the loop, so later lists
                // are not copied.
                config.CancellationToken.ThrowIfCancellationRequested();
                // The resource's id is tried first. Without a parseable or existing id, the list
                // is sought by URL, or by name when there is no URL.
                var source = (Guid.TryParse(resource.ID, out var id) ? web.GetListById(id) : null) ?? web.GetListByUrl(resource.Url ?? resource.Name);
                if (source == null)
                {
                    config.Logger?.LogError($"StartListMigration: the list '{resource.Name}' no longer exists at {web.Url}");
                    continue;
                }
                await MigrateList(source, srcSiteUrl, destSiteUrl);
            }
        }

        private async Task MigrateList(SPList source, string srcSiteUrl, string destSiteUrl)
        {
            var config = OMigrationConfigPackage;
            var srcModel = SharePointRequest.ToModel(source);
            // The source list's identity, location, template and versioning settings are passed to
            // the list connector as an SCListOrLibrary.
            var scList = new SCListOrLibrary
            {
                Id = source.Id.ToString(),
                Title = source.Title,
                Url = srcModel.Url,
                AbsoluteUrl = srcModel.AbsoluteUrl,
                SiteUrl = srcSiteUrl,
                BaseType = srcModel.BaseType,
                TemplateFeatureId = source.TemplateFeatureId,
                EnableVersioning = source.EnableVersioning,
                EnableMinorVersions = source.EnableMinorVersions
            };

            // The connector reports the list and returns null when it could not be created.
            var destList = await MigrationBaseFactory.GetInstance<ISCListMigrator>().MigrateList(scList, destSiteUrl);
            // A null result ends the copy of this list only; the next list still runs.
            if (destList == null)
                return;
            // The destination list is read again by id to get its server state. When that read
            // finds nothing, the connector's result is kept.
            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
                destList = await listHelper.GetListById(destList.Id, config.DestinationConnection, destSiteUrl) ?? destList;

            // The columns of the source the destination lacks.
            var target = SharePointRequest.List(SharePointRequest.Web(config.DestinationConnection, destSiteUrl), destList);
            var option = config.Template?.ListCopyOption;
            // Permissions are copied only when the option asks for it and the source list does not
            // inherit. With no options object, none are copied.
            if (option?.IsCustomPermissions == true && source.HasUniqueRoleAssignments)
                CopyPermissions(source, target);
            List<SKField> missing;
            // Columns that come from the base type are left out. A column counts as present when
            // the destination has one with the same internal name.
            lock (source.Web.Server.SyncRoot)
                missing = source.Fields.Where(f => !f.FromBaseType && target.GetField(f.InternalName) == null)
                    .Select(f => new SKField { Id = f.Id, InternalName = f.InternalName, DisplayName = f.Title, FieldTypeAsString = f.TypeAsString }).ToList();
            if (missing.Count > 0)
            {
                var info = new SCListMigrationInfo { Srcsiteurl = srcSiteUrl, Destsiteurl = destSiteUrl, SrcList = srcModel, DestList = destList };
                await MigrationBaseFactory.GetInstance<ISCColumnMigrator>().CreateListColumns(info, missing);
            }

            // The list's content types, when the options copy them: each is ensured as a site content type
            // of the destination web, then added to the list.
            if (config.Template?.ListCopyOption?.CanCopyColumnsAndContentTypes == true)
            {
                List<SKContentTypeBase> contentTypes;
                // Content types are compared by name without regard to case, and only those the
                // destination list lacks are migrated.
                lock (source.Web.Server.SyncRoot)
                    contentTypes = source.ContentTypes.Where(c => target.ContentTypes.All(t => !t.Name.Equals(c.Name, StringComparison.OrdinalIgnoreCase)))
                        .Select(c => new SKContentTypeBase { Name = c.Name }).ToList();
                if (contentTypes.Count > 0)
                {
                    using (var contentTypeMigrator = MigrationBaseFactory.GetInstance<ISKContentTypeMigrator>())
                        await contentTypeMigrator.StartMigrateContentTypes(contentTypes);
                    // After the migrator has run, each content type is looked up among the
                    // destination web's site content types. One not found there is skipped rather
                    // than added.
                    foreach (var siteContentType in contentTypes.Select(c => SKSchemaCopy.FindContentType(target.Web, c)).Where(c => c != null))
                        target.AddContentType(siteContentType);
                }
            }

            // The content: every item, with the run's item-exists behaviour; a plain item is known by its title and created time.
            List<string> itemIds;
            // The ids are taken as a snapshot under the lock, because the content copy runs later
            // with await, which cannot appear inside a lock.
            lock (source.Web.Server.SyncRoot)
                itemIds = source.Items.Select(i => i.Id.ToString()).ToList();
            // The copy options: no content unless IsListContent; item permissions, a date range and a version limit as chosen.
            if (itemIds.Count == 0 || option?.IsListContent == false)
                return;
            // Only IsListContent set to false skips the content. With no options object, the items
            // are still copied, item permissions are preserved and Versions is 0.
            var template = new ContentMigrationTemplateMessage
            {
                ContentMigrationTemplate = new ContentMigrationTemplate(),
                ColumnMappings = new List<SKFieldMappingInfo>(),
                FileSystemColumnMappings = new List<SKFieldMappingInfo>(),
                SilentModeActionBehaviour = config.Template?.SilentModeActionBehaviour ?? new SilentModeActionBehaviour(),
                BehaviourColumn = "Title",
                IsUniquePermissions = option?.CanPreserveItemUniquePermissions ?? true,
                IsFilterByRangeEnabled = option?.IsFilterByRangeEnabled == true,
                FilterByRangeType = option?.FilterByRangeType ?? TimeStamps.Created,
                FilterRangeStartDate = option?.FilterRangeStartDate.ToString(),
                FilterRangeEndDate = option?.FilterRangeEndDate.ToString(),
                IsLimitEnabled = option?.IsLimitEnabled == true,
                Versions = option?.Versions ?? 0
            };
            // The content migrator gets the source and destination lists as id and title, and no
            // view id.
            using (var contentMigrator = MigrationBaseFactory.GetInstance<ISKContentMigrator>())
                await contentMigrator.StartContentMigration(itemIds, template, new Resource { ID = source.Id.ToString(), Name = source.Title },
                    new Resource { ID = destList.Id.ToString(), Name = destList.Title }, srcSiteUrl, destSiteUrl,
                    source.IsLibrary ? SharePointSiteObject.Library : SharePointSiteObject.List, null);
        }

        /// <summary>
        /// A list with its own permissions (the Permissions option): the copy stops inheriting and each
        /// user or group (under the user and group mappings) gets its levels (under the permission level mappings).
        /// </summary>
        private void CopyPermissions(SPList source, SPList target)
        {
            var config = OMigrationConfigPackage;
            List<SPRoleAssignment> assignments;
            // The role assignments are copied under the source lock, so the writes that follow
            // work on a fixed set.
            lock (source.Web.Server.SyncRoot)
                assignments = source.RoleAssignments.Select(a => a.Copy()).ToList();
            target.BreakRoleInheritance(false);
            foreach (var assignment in assignments)
            {
                // Each principal's login name and title are mapped through the people and group
                // mappings, and the result is ensured on the destination server as a user or
                // group, as in the source.
                var principal = target.Web.Server.EnsurePrincipal(SKSiteObjectMappings.MapPrincipal(config.PeopleOrGroupMappings, assignment.Principal.LoginName, assignment.Principal.Title), assignment.Principal.IsGroup);
                foreach (var role in assignment.Roles)
                {
                    try
                    {
                        // Each level is mapped by name. A level the target refuses with
                        // InvalidOperationException is logged, and the remaining levels and
                        // principals are still processed.
                        target.AddRoleAssignment(principal, SKSiteObjectMappings.MapPermissionLevel(config.PermisssionLevelMappings, new SKPermission { Name = role }));
                    }
                    catch (InvalidOperationException ex)
                    {
                        config.Logger?.LogException(ex, $"CopyPermissions: '{target.Title}' could not give '{principal.LoginName}' the level '{role}': ");
                    }
                }
            }
        }

        /// <summary>
        /// The source web is the run's current source web, reached through the source connection.
        /// </summary>
        private SPWeb SourceWeb() => SharePointRequest.Web(OMigrationConfigPackage.SourceConnection, OMigrationConfigPackage.CurrentSourceWeb.SiteUrl);
    }
}
