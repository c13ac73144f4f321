/*
 * Looks up lists on a site by URL or by id, and creates new ones, returning them as migrator
 * models. A lookup that finds nothing gives false or null instead of throwing, while CreateList
 * throws when the list already exists.
 */
using System;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Helper
{
    /// <summary>Finds and creates lists on a destination site.</summary>
    public partial class SKListHelper : SharePointServiceBase, ISKListHelper
    {
        public SKListHelper(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task<Tuple<bool, string>> CheckIsListExists(Connection connection, string siteUrl, string listUrl)
        {
            var list = Web(connection, siteUrl).GetListByUrl(listUrl);
            // The id is formatted "d" (hyphenated, no braces) and is null when the list is
            // missing.
            return Task.FromResult(Tuple.Create(list != null, list?.Id.ToString("d")));
        }

        public Task<SKListOrLibrary> GetListbyUrl(Connection connection, string siteUrl, string listUrl)
        {
            var web = Web(connection, siteUrl);
            // When the URL is not itself a list URL, its server path with the trailing slash
            // trimmed is matched to the list that contains it. A folder or file URL therefore
            // resolves to its list.
            var list = web.GetListByUrl(listUrl) ?? web.GetListForUrl(SharePointHost.SharePointServer.PathOf(listUrl ?? string.Empty).TrimEnd('/'));
            return Task.FromResult(list == null ? null : SharePointRequest.ToModel(list));
        }

        public Task<SKListOrLibrary> GetListById(Guid listId, Connection connection, string siteUrl)
        {
            var list = Web(connection, siteUrl).GetListById(listId);
            return Task.FromResult(list == null ? null : SharePointRequest.ToModel(list));
        }

        public Task<SKListOrLibrary> CreateList(Connection connection, string siteUrl, SKListOrLibrary list, Guid templateFeatureId = default(Guid))
        {
            var web = Web(connection, siteUrl);
            // As on SharePoint, a list without a URL takes its title as its URL.
            string listUrl = string.IsNullOrEmpty(list.Url) ? list.Title : list.Url;
            // Both the URL and the title are tested as list URLs, so a new list whose title
            // matches an existing list's URL is refused as well.
            if (web.GetListByUrl(listUrl) != null || web.GetListByUrl(list.Title) != null)
                throw new InvalidOperationException($"A list or library with the title '{list.Title}' or the URL '{listUrl}' already exists at {web.Url}.");
            // Only BaseType DocumentLibrary creates a library. Every other base type creates a
            // plain list.
            var created = web.AddList(list.Title, listUrl, list.BaseType == BaseType.DocumentLibrary, templateFeatureId);
            created.EnableVersioning = list.EnableVersioning;
            // Minor versions are turned on only together with versioning. EnableMinorVersions true
            // with EnableVersioning false gives no minor versions.
            created.EnableMinorVersions = list.EnableVersioning && list.EnableMinorVersions;
            return Task.FromResult(SharePointRequest.ToModel(created));
        }
    }
}
