/*
 * Turns the web's site columns and content types, a list's columns and content types, and the
 * server's term store into the models the explorers and mapping dialogs show. Each public method
 * takes the server's SyncRoot lock while it reads and finds the list it needs by id, sometimes
 * also by URL, title or name. It then builds an absolute scope URI from the server's base URL and
 * the list's root folder, or from the web URL for site-level items. Content types go through the
 * generic ToModel, which resolves each field link through the same SPField mapper that lists
 * columns alone, so a column carries the same flags in both places. Terms are mapped recursively,
 * with each term's children under its Terms.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>
    /// What the site column, content type and managed metadata explorers list: the web's site
    /// columns, its site content types and a list's content types (each with the columns its
    /// field links name), and the term store (groups, term sets, terms).
    /// </summary>
    public partial class SPDataProvider
    {
        /// <summary>The groups SharePoint lists its own site columns and content types under.</summary>
        private static readonly string[] BuiltInGroups = { "Base Columns", "Core Contact and Calendar Columns", "Core Document Columns", "Core Task and Issue Columns",
                                                           "Document Content Types", "Folder Content Types", "List Content Types", "_Hidden" };

        /// <summary>
        /// With isSiteCollection false, IsRootWeb is true only when the web sits at /.
        /// </summary>
        public SKWeb GetWeb() => ToModel(Web, false);

        /// <summary>
        /// Columns are sorted by group, then title, and each one carries the web URL as its scope.
        /// </summary>
        public List<SKField> GetSiteColumns()
        {
            var web = Web;
            lock (web.Server.SyncRoot)
                return web.SiteFields.OrderBy(f => f.Group).ThenBy(f => f.Title).Select(f => ToModel(f, new Uri(web.Url))).ToList();
        }

        /// <summary>
        /// Site content types resolve their field links against the web's site columns, not a
        /// list's columns, and are sorted by group, then name.
        /// </summary>
        public List<SKContentTypeBase> GetContentTypes()
        {
            var web = Web;
            lock (web.Server.SyncRoot)
                return web.ContentTypes.OrderBy(c => c.Group).ThenBy(c => c.Name)
                          .Select(c => ToModel<SKContentTypeBase>(c, web, web.SiteFields, new Uri(web.Url))).ToList();
        }

        /// <summary>
        /// This overload throws for an unknown id, while the other overload also tries the title.
        /// </summary>
        public List<SKContentType> GetListContentTypes(Guid listId)
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                var list = web.GetListById(listId) ?? throw new InvalidOperationException($"List '{listId}' does not exist in the site.");
                // The scope is the server's base URL with the list's root folder path appended.
                // new Uri throws if that is not an absolute URI.
                var scope = new Uri(web.Server.BaseUrl + list.RootFolderUrl);
                return list.ContentTypes.Select(c => ToModel<SKContentType>(c, web, list.Fields, scope)).ToList();
            }
        }

        public List<SKContentTypeBase> GetListContentTypes(Guid listId, string listTitle)
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                // A list copied or recreated since its id was read is still found by its title.
                var list = web.GetListById(listId) ?? (string.IsNullOrEmpty(listTitle) ? null : web.GetListByUrl(listTitle))
                           ?? throw new InvalidOperationException($"List '{listTitle ?? listId.ToString()}' does not exist in the site.");
                var scope = new Uri(web.Server.BaseUrl + list.RootFolderUrl);
                // Each item is built as an SKContentType and then cast up to the base type the
                // result list holds.
                return list.ContentTypes.Select(c => (SKContentTypeBase)ToModel<SKContentType>(c, web, list.Fields, scope)).ToList();
            }
        }

        public SKTermStore GetTermStore()
        {
            var server = Web.Server;
            lock (server.SyncRoot)
            {
                // Only the store's default language is passed down, so each term set name and term
                // description is recorded under that one language.
                var store = server.TermStore;
                return new SKTermStore
                {
                    Id = store.Id,
                    Name = store.Name,
                    DefaultLanguage = store.DefaultLanguage,
                    TermGroups = store.Groups.OrderBy(g => g.Name).Select(g => new SKTermGroup
                    {
                        Id = g.Id,
                        Name = g.Name,
                        Description = g.Description,
                        TermSets = g.TermSets.OrderBy(s => s.Name).Select(s => ToModel(s, store.DefaultLanguage)).ToList()
                    }).ToList()
                };
            }
        }

        /// <summary>
        /// Title fills both Title and DisplayName. A column counts as built-in when it comes from
        /// the base type or sits in one of BuiltInGroups. FieldTypeKind is parsed from the type
        /// name ignoring case, and falls back to Invalid when the name is no enum member, as with a
        /// custom type.
        /// </summary>
        private static SKField ToModel(SPField field, Uri scope)
        {
            return new SKField
            {
                Id = field.Id,
                InternalName = field.InternalName,
                Title = field.Title,
                DisplayName = field.Title,
                FieldTypeAsString = field.TypeAsString,
                Group = field.Group,
                Description = field.Description,
                Hidden = field.Hidden,
                Required = field.Required,
                Scope = scope,
                IsBuiltIn = field.FromBaseType || BuiltInGroups.Contains(field.Group, StringComparer.OrdinalIgnoreCase),
                AllowMultipleValues = IsMultiValued(field),
                EnforceUniqueValues = SchemaFlag(field, "EnforceUniqueValues"),
                FieldTypeKind = Enum.TryParse(field.TypeAsString, true, out FieldTypeKind kind) ? kind : FieldTypeKind.Invalid
            };
        }

        /// <summary>Multi-value types (LookupMulti, UserMulti, TaxonomyFieldTypeMulti, MultiChoice) and columns whose schema says Mult="TRUE".</summary>
        private static bool IsMultiValued(SPField field)
        {
            // A null type becomes empty so the string checks do not throw. Example: a column whose
            // type is plain Lookup but whose schema holds Mult="TRUE" is still multi-valued
            // through SchemaFlag.
            var type = field.TypeAsString ?? string.Empty;
            return type.EndsWith("Multi", StringComparison.OrdinalIgnoreCase) || type.StartsWith("Multi", StringComparison.OrdinalIgnoreCase) || SchemaFlag(field, "Mult");
        }

        /// <summary>Whether the column's schema sets the attribute to TRUE.</summary>
        private static bool SchemaFlag(SPField field, string attribute)
        {
            // This is a text search, not XML parsing. It needs exactly attribute="TRUE" with
            // double quotes and nothing around the equals sign, in any letter case. Single quotes
            // or FALSE give false.
            return !string.IsNullOrEmpty(field.SchemaXml)
                   && field.SchemaXml.IndexOf(attribute + "=\"TRUE\"", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The fields a mapping never offers: item ids and the file's place, which SharePoint sets itself.</summary>
        private static readonly string[] SystemFields = { "ID", "GUID", "UniqueId", "FileRef", "FileDirRef", "FSObjType", "ContentTypeId", "_UIVersionString", "Attachments" };

        public List<SKField> GetColumnMappingFields(string listId, bool isSource = false)
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                // listId must be GUID text; anything else makes new Guid throw before any list
                // lookup.
                var list = web.GetListById(new Guid(listId)) ?? throw new InvalidOperationException($"List '{listId}' does not exist in the site.");
                var scope = new Uri(web.Server.BaseUrl + list.RootFolderUrl);
                // A source column is only read, so its computed columns may be mapped from; a
                // destination column is written, so computed columns are left out.
                return list.Fields.Where(f => !SystemFields.Contains(f.InternalName, StringComparer.OrdinalIgnoreCase)
                                              && (isSource || !string.Equals(f.TypeAsString, "Computed", StringComparison.OrdinalIgnoreCase)))
                                  .Select(f => ToModel(f, scope)).ToList();
            }
        }

        /// <summary>
        /// Lookup order: the list's id when it parses as a GUID, then its Url, then its Name. A
        /// content type that is not found gives an empty list rather than an error.
        /// </summary>
        public List<SKField> GetContentTypeFields(Resource list, string contentTypeId)
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                var spList = (list?.ID != null && Guid.TryParse(list.ID, out var id) ? web.GetListById(id) : null) ?? web.GetListByUrl(list?.Url ?? list?.Name)
                             ?? throw new InvalidOperationException($"List '{list?.Name}' does not exist in the site.");
                // contentTypeId may hold an id or a name. The id match is tried first, then the
                // name, both ignoring case.
                var contentType = spList.ContentTypes.FirstOrDefault(c => string.Equals(c.Id, contentTypeId, StringComparison.OrdinalIgnoreCase))
                                  ?? spList.ContentTypes.FirstOrDefault(c => string.Equals(c.Name, contentTypeId, StringComparison.OrdinalIgnoreCase));
                if (contentType == null)
                    return new List<SKField>();
                var scope = new Uri(web.Server.BaseUrl + spList.RootFolderUrl);
                // The content type's columns come back with Required and Hidden taken from its
                // field links, resolved against the list's own columns.
                return ToModel<SKContentType>(contentType, web, spList.Fields, scope).Fields ?? new List<SKField>();
            }
        }

        /// <summary>A content type with the columns its field links name (from fields), each Required as its link says.</summary>
        private static T ToModel<T>(SPContentType contentType, SPWeb web, List<SPField> fields, Uri scope) where T : SKContentTypeBase, new()
        {
            // Web is mapped anew for each content type, always as a web that does not start a site
            // collection.
            return new T
            {
                Id = new SKContentTypeId { Value = contentType.Id },
                Name = contentType.Name,
                Group = contentType.Group,
                Description = contentType.Description,
                Scope = scope,
                IsBuiltIn = contentType.BuiltIn,
                Web = ToModel(web, false),
                Fields = contentType.FieldLinks.Select(link =>
                {
                    // A link is matched to a column by id, then by the column's internal name
                    // against the link's Name.
                    var field = fields.FirstOrDefault(f => f.Id == link.FieldId)
                                ?? fields.FirstOrDefault(f => f.InternalName.Equals(link.Name, StringComparison.OrdinalIgnoreCase));
                    // A link that matches no column still yields a bare SKField built from the
                    // link's id and name, so no link is dropped.
                    var model = field == null ? new SKField { Id = link.FieldId, InternalName = link.Name, DisplayName = link.Name, Title = link.Name } : ToModel(field, scope);
                    // Required always comes from the link, overriding the column's own setting: a
                    // Required column linked with Required false comes out not required. Hidden is
                    // true when either the column or the link hides it.
                    model.Required = link.Required;
                    model.Hidden = model.Hidden || link.Hidden;
                    return model;
                }).ToList()
            };
        }

        /// <summary>
        /// TermSetType follows IsOpenForTermCreation: an open set reads "Open", any other "Closed".
        /// Stakeholders and custom properties are copied into new collections, and NameByLanguage
        /// holds only the given language.
        /// </summary>
        private static SKTermSet ToModel(SPTermSet set, int language)
        {
            return new SKTermSet
            {
                Id = set.Id,
                Label = set.Name,
                Description = set.Description,
                TermGroup = set.Group?.Name,
                IsAvailableForTagging = set.IsAvailableForTagging,
                IsOpenforTermCreation = set.IsOpenForTermCreation,
                TermSetType = set.IsOpenForTermCreation ? "Open" : "Closed",
                StakeHolders = set.Stakeholders.ToList(),
                Contact = set.Contact,
                CustomSortOrder = set.CustomSortOrder,
                CustomProperties = new Dictionary<string, string>(set.CustomProperties),
                NameByLanguage = new Dictionary<int, string> { { language, set.Name } },
                Terms = ToModels(set.Terms, set.Name, language)
            };
        }

        /// <summary>The terms with the terms under them; a term without children has Terms null.</summary>
        private static ConcurrentBag<SKTerm> ToModels(List<SPTerm> terms, string termSet, int language)
        {
            // Recursion stops at a level with no terms: it gives null rather than an empty bag.
            // Every term in the tree records the term set's name.
            if (terms.Count == 0)
                return null;
            return new ConcurrentBag<SKTerm>(terms.Select(t => new SKTerm
            {
                Id = t.Id,
                Label = t.Name,
                Description = t.Description,
                DescriptionByLanguage = new Dictionary<int, string> { { language, t.Description } },
                TermSet = termSet,
                Terms = ToModels(t.Terms, termSet, language)
            }));
        }
    }
}
