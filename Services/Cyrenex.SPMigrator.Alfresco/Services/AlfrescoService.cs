/*
 * Serves the migration's Alfresco reads: node listings, metadata, versions, content, permissions,
 * tags, people and aspect definitions. Most calls go through Server(), which logs in when the held
 * Token is missing or past ExpiresOn, checks the ticket with the AlfrescoServer at the URL, and
 * converts AlfrescoNode objects with ToNode(server, ...). The paged children listing and the
 * aspect lookup call the REST API through IHttpService after EnsureToken, then parse the JSON with
 * ToNode(JObject) and ToProperties. Token and the connection are state shared by all calls, and
 * Dispose clears the token so the next call logs in again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AlfrescoHost;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Alfresco.Services.Http;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Newtonsoft.Json.Linq;
using MemoryStream = System.IO.MemoryStream;
using Stream = System.IO.Stream;

namespace Cyrenex.SPMigrator.Alfresco.Services
{
    /// <summary>
    /// Alfresco client. It talks to the repository at the connection's SiteUrl (the stand-in
    /// repository started at that address) and turns its nodes into the models the migration uses.
    /// A call made before any login logs in with the run's Alfresco connection first. Listings
    /// for the explorer and aspect definitions go through the repository's REST API (IHttpService).
    /// </summary>
    public class AlfrescoService : IAlfrescoService
    {
        /// <summary>
        /// A token counts as expired one hour after login by the local UTC clock; Server and
        /// EnsureToken log in again once UtcNow reaches ExpiresOn.
        /// </summary>
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);
        private const string ApiPath = "/api/-default-/public/alfresco/versions/1/";
        /// <summary>
        /// Items asked for per request in the paged children listing; skipCount grows by this much
        /// each round.
        /// </summary>
        private const int PageSize = 100;
        private readonly IMigrationBaseFactory _migrationBaseFactory;
        private readonly IHttpService _httpService;
        /// <summary>
        /// Set by InitializeAccessToken or by the Connection setter. When it is null, Connection
        /// falls back to the factory's migration config.
        /// </summary>
        private AlfrescoConnection _connection;

        public AlfrescoService(IMigrationBaseFactory migrationBaseFactory, IHttpService httpService = null)
        {
            _migrationBaseFactory = migrationBaseFactory;
            // A caller may pass its own IHttpService; otherwise a new HttpService is made.
            _httpService = httpService ?? new HttpService();
        }

        public AlfrescoToken Token { get; set; }

        public AlfrescoConnection Connection
        {
            // A connection set here or by a login wins over the run's configured one. Null when
            // neither exists, which makes Server and EnsureToken throw.
            get => _connection ?? _migrationBaseFactory?.MigrationConfig?.AlfrescoConnection;
            set => _connection = value;
        }

        public async Task<AlfrescoToken> InitializeAccessToken(AlfrescoConnection alfrescoConnection, int retryCount = 0)
        {
            // The connection is stored before the login, so later calls use it even when every
            // attempt fails.
            _connection = alfrescoConnection ?? throw new ArgumentNullException(nameof(alfrescoConnection));
            // With retryCount 2, up to three logins are tried. The filter lets a WebException
            // through once attempt reaches retryCount, and any other exception leaves at once.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    string ticket = AlfrescoServer.At(alfrescoConnection.SiteUrl).Login(alfrescoConnection.UserName, alfrescoConnection.Password);
                    // ExpiresOn comes from the local clock at login, not from the repository.
                    return await Task.FromResult(new AlfrescoToken { Ticket = ticket, ExpiresOn = DateTime.UtcNow.Add(TokenLifetime) });
                }
                catch (System.Net.WebException) when (attempt < retryCount)
                {
                    // A failed login is tried again up to retryCount more times.
                }
            }
        }

        /// <summary>The repository of siteUrl (or of the connection), after checking the token, logging in when there is none.</summary>
        private AlfrescoServer Server(string siteUrl = null)
        {
            // A null or empty siteUrl means the connection's repository. The login below still
            // uses the connection's URL and credentials, whatever siteUrl is.
            string url = string.IsNullOrEmpty(siteUrl) ? Connection?.SiteUrl : siteUrl;
            var server = AlfrescoServer.At(url);
            if (Token == null || Token.ExpiresOn <= DateTime.UtcNow)
            {
                if (Connection == null)
                    throw new InvalidOperationException("No Alfresco connection to log in with.");
                Token = InitializeAccessToken(Connection).GetAwaiter().GetResult();
            }
            // The ticket is checked against the repository at url on every call, including right
            // after a fresh login.
            server.CheckTicket(Token.Ticket);
            return server;
        }

        public Task<IEnumerable<Node>> GetNodeChildrens(Node node)
        {
            var server = Server();
            // ToList converts the children now, while the server just checked is in hand; each
            // child carries its parent one level deep.
            IEnumerable<Node> children = server.Children(node.Id).Select(n => ToNode(server, n, true)).ToList();
            return Task.FromResult(children);
        }

        public async Task<IEnumerable<Node>> GetNodeChildrens(Node node, int skip)
        {
            EnsureToken();
            var children = new List<Node>();
            // A null node lists the repository root ("-root-"), and the id is URL-escaped.
            string baseUrl = $"{Connection.SiteUrl.TrimEnd('/')}{ApiPath}nodes/{Uri.EscapeDataString(node?.Id ?? "-root-")}/children";
            // Example: with skip 0 and 250 children, requests go out with skipCount 0, 100 and
            // 200. The third reply says hasMoreItems is false, and the 250 nodes are returned.
            for (int skipCount = skip; ; skipCount += PageSize)
            {
                // The include list asks for properties, aspects, path and definition, so
                // ToNode(JObject) can fill those members.
                var reply = await _httpService.GetJsonAsync($"{baseUrl}?skipCount={skipCount}&maxItems={PageSize}&include=properties,aspectNames,path,definition", Token);
                var list = reply["list"];
                foreach (var entry in list?["entries"] ?? new JArray())
                    children.Add(ToNode((JObject)entry["entry"]));
                // A reply without list or pagination counts as the last page, so the loop ends
                // after that request.
                if (list?["pagination"]?.Value<bool>("hasMoreItems") != true)
                    return children;
            }
        }

        public async Task<Aspect> GetAspectColumnsAsync(string aspectName, int retryCount = 0)
        {
            EnsureToken();
            // Same retry rule as InitializeAccessToken: retryCount extra attempts, on WebException
            // only.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // The aspect name is escaped, so "cm:titled" is sent as "cm%3Atitled".
                    var reply = await _httpService.GetJsonAsync($"{Connection.SiteUrl.TrimEnd('/')}{ApiPath}aspects/{Uri.EscapeDataString(aspectName)}", Token);
                    // The reply must hold an entry object. A missing properties array gives an
                    // empty Properties list through ToProperties.
                    var entry = (JObject)reply["entry"];
                    return new Aspect
                    {
                        Id = entry.Value<string>("id"),
                        Title = entry.Value<string>("title"),
                        Properties = ToProperties(entry["properties"])
                    };
                }
                catch (System.Net.WebException) when (attempt < retryCount)
                {
                    // A failed request is tried again up to retryCount more times.
                }
            }
        }

        /// <summary>Logs in with the connection when there is no token or it has expired.</summary>
        private void EnsureToken()
        {
            // Unlike Server, this checks only the local expiry and does not ask the repository to
            // check the ticket.
            if (Connection == null)
                throw new InvalidOperationException("No Alfresco connection to log in with.");
            if (Token == null || Token.ExpiresOn <= DateTime.UtcNow)
                Token = InitializeAccessToken(Connection).GetAwaiter().GetResult();
        }

        private static List<Property> ToProperties(JToken properties)
        {
            // A null token gives an empty list. Each Property's NodeType is left unset, and a
            // missing isMultiValued counts as false.
            return (properties ?? new JArray()).Select(p => new Property
            {
                Id = p.Value<string>("id"),
                Title = p.Value<string>("title"),
                DataType = p.Value<string>("dataType"),
                DefaultValue = p.Value<string>("defaultValue"),
                IsMultiValued = p.Value<bool?>("isMultiValued") ?? false
            }).ToList();
        }

        /// <summary>The model of a node entry of a REST reply.</summary>
        private static Node ToNode(JObject entry)
        {
            // A missing createdByUser or modifiedByUser gives a null UserInfo.
            UserInfo user(JToken u) => u == null ? null : new UserInfo { Id = u.Value<string>("id"), DisplayName = u.Value<string>("displayName") };
            var properties = new Dictionary<string, object>();
            // Array values become lists of strings, and other values go through ToObject<object>,
            // so scalars keep their JSON type. A missing properties object gives an empty
            // dictionary.
            foreach (var property in (JObject)entry["properties"] ?? new JObject())
                properties[property.Key] = property.Value is JArray array ? array.Select(v => v.ToString()).ToList() : property.Value.ToObject<object>();
            // Title and Description come from the cm:title and cm:description properties. Path,
            // content and definition stay null when the reply lacks them.
            return new Node
            {
                Id = entry.Value<string>("id"),
                Name = entry.Value<string>("name"),
                NodeType = entry.Value<string>("nodeType"),
                IsFolder = entry.Value<bool?>("isFolder") ?? false,
                Title = properties.TryGetValue("cm:title", out var title) ? title?.ToString() : null,
                Description = properties.TryGetValue("cm:description", out var description) ? description?.ToString() : null,
                Path = entry["path"] == null ? null : new Path { Name = entry["path"].Value<string>("name") },
                ContentInfo = entry["content"] == null ? null : new ContentInfo { MimeType = entry["content"].Value<string>("mimeType"), SizeInBytes = entry["content"].Value<long?>("sizeInBytes") ?? 0 },
                CreatedByUser = user(entry["createdByUser"]),
                ModifiedByUser = user(entry["modifiedByUser"]),
                CreatedAt = entry.Value<string>("createdAt"),
                ModifiedAt = entry.Value<string>("modifiedAt"),
                AspectNames = entry["aspectNames"]?.Select(a => a.ToString()).ToList(),
                Definition = entry["definition"] == null ? null : new Definition { Properties = ToProperties(entry["definition"]["properties"]) },
                Properties = properties
            };
        }

        public Task<NodeEntry> GetListItemMetaData(string siteUrl, string itemId)
        {
            var server = Server(siteUrl);
            // Unlike GetNodeMetadata, this returns the full node model together with its parent.
            return Task.FromResult(new NodeEntry { Node = ToNode(server, server.GetNode(itemId), true) });
        }

        public Task<Dictionary<string, string>> GetNodeMetadata(string siteUrl, string nodeId)
        {
            var server = Server(siteUrl);
            var node = server.GetNode(nodeId);
            // Dates are written in the round-trip "o" format with the invariant culture.
            var metadata = new Dictionary<string, string>
            {
                ["cm:name"] = node.Name,
                ["cm:created"] = node.CreatedAt.ToString("o", CultureInfo.InvariantCulture),
                ["cm:creator"] = node.CreatedBy,
                ["cm:modified"] = node.ModifiedAt.ToString("o", CultureInfo.InvariantCulture),
                ["cm:modifier"] = node.ModifiedBy
            };
            // The title and description keys are added only when the node has them.
            if (node.Title != null)
                metadata["cm:title"] = node.Title;
            if (node.Description != null)
                metadata["cm:description"] = node.Description;
            // Runs after the fixed keys, so a node property with the same key, such as cm:name,
            // replaces the value set above.
            AddProperties(metadata, node.Properties);
            // Tags are held as references to tag nodes, so the property has no text of its own;
            // GetTagNames gives their names.
            if (node.Tags.Count > 0)
                metadata["cm:taggable"] = null;
            return Task.FromResult(metadata);
        }

        public Task<Dictionary<string, string>> GetNodeVersionMetadata(string siteUrl, string nodeId, string versionId)
        {
            var server = Server(siteUrl);
            var node = server.GetNode(nodeId);
            // An empty versionId gives the latest version; an unknown label makes FindVersion
            // throw.
            var version = FindVersion(node, versionId);
            var metadata = new Dictionary<string, string>
            {
                ["cm:name"] = node.Name,
                ["cm:versionLabel"] = version.Label,
                ["cm:modified"] = version.ModifiedAt.ToString("o", CultureInfo.InvariantCulture),
                ["cm:modifier"] = version.ModifiedBy,
                ["cm:versionComment"] = version.Comment
            };
            // The version's properties replace fixed keys with the same name, as in
            // GetNodeMetadata.
            AddProperties(metadata, version.Properties);
            return Task.FromResult(metadata);
        }

        public Task<PermissionsInfo> GetNodePermissions(string siteUrl, string nodeId)
        {
            // Only the entries set on the node itself are copied, each as an authority and a role
            // name.
            var node = Server(siteUrl).GetNode(nodeId);
            return Task.FromResult(new PermissionsInfo
            {
                IsInheritanceEnabled = node.IsInheritanceEnabled,
                LocallySet = node.LocallySet.Select(p => new PermissionElement { AuthorityId = p.AuthorityId, Name = p.Name }).ToList()
            });
        }

        public Task<List<FileVersionInfo>> GetNodeVersions(ActionType actionType, string siteUrl, string nodeId, string destItemUrlFromList = null)
        {
            var server = Server(siteUrl);
            // When siteUrl is null, the connection's SiteUrl is used to build the version URLs.
            return Task.FromResult(VersionsOf(server, server.GetNode(nodeId), siteUrl ?? Connection.SiteUrl, destItemUrlFromList));
        }

        public Task<List<FileVersionInfo>> GetAllVersions(SCFile file)
        {
            var server = Server();
            // The file's Id is taken as a node id on the connection's repository.
            return Task.FromResult(VersionsOf(server, server.GetNode(file.Id), Connection.SiteUrl, null));
        }

        public Task<Stream> GetFileContent(string siteUrl, string nodeId, string versionId)
        {
            var node = Server(siteUrl).GetNode(nodeId);
            // Folders have no content, so this throws before any version lookup.
            if (node.IsFolder)
                throw new InvalidOperationException($"The node '{node.Name}' has no content.");
            // A version without bytes gives an empty stream, and the stream wraps the array
            // read-only.
            var content = FindVersion(node, versionId).Content ?? new byte[0];
            return Task.FromResult<Stream>(new MemoryStream(content, false));
        }

        public Task<Node> GetShortCutActualPath(string siteUrl, string destination)
        {
            var server = Server(siteUrl);
            // The destination is matched first as a node id, then as a path. If neither matches,
            // this throws.
            var target = server.Nodes.FirstOrDefault(n => n.Id == destination) ?? server.GetNodeByPath(destination)
                         ?? throw new InvalidOperationException($"The shortcut destination '{destination}' does not exist.");
            return Task.FromResult(ToNode(server, target, true));
        }

        public Task<string> GetTagNames(string siteUrl, string nodeId)
        {
            // Tag names are joined by commas with no spaces; a node without tags gives an empty
            // string.
            return Task.FromResult(string.Join(",", Server(siteUrl).GetNode(nodeId).Tags));
        }

        public Task<List<AlfrescoPerson>> GetUsers()
        {
            // Name joins the non-empty first and last names with one space, so a person with
            // neither gets an empty name.
            return Task.FromResult(Server().People.Select(p => new AlfrescoPerson
            {
                ID = p.Id,
                Name = string.Join(" ", new[] { p.FirstName, p.LastName }.Where(s => !string.IsNullOrEmpty(s))),
                Email = p.Email
            }).ToList());
        }

        private static AlfrescoVersion FindVersion(AlfrescoNode node, string versionId)
        {
            // A node with no versions throws here, so GetFileContent and GetNodeVersionMetadata
            // fail for it.
            if (node.Versions.Count == 0)
                throw new InvalidOperationException($"The node '{node.Name}' has no versions.");
            // The last entry of Versions is the current version.
            if (string.IsNullOrEmpty(versionId))
                return node.Versions.Last();
            // A label that is not found raises a WebException with ProtocolError status and a 404
            // message.
            return node.Versions.FirstOrDefault(v => v.Label == versionId)
                   ?? throw new System.Net.WebException($"The remote server returned an error: (404) Not Found. Version {versionId} of {node.Name}", System.Net.WebExceptionStatus.ProtocolError);
        }

        private static void AddProperties(Dictionary<string, string> metadata, Dictionary<string, object> properties)
        {
            // Numbers and dates are formatted through IFormattable with the invariant culture, so
            // 1.5 gives "1.5" under any machine culture. Strings pass as they are, and null or
            // list values give null.
            foreach (var property in properties)
            {
                // Multi-valued properties (lists of references) have no single text value.
                metadata[property.Key] = property.Value == null || (property.Value is IEnumerable && !(property.Value is string)) ? null
                    : property.Value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : property.Value.ToString();
            }
        }

        /// <summary>
        /// One FileVersionInfo a version, newest first. Version "M.m" gets SharePoint's number
        /// M * 512 + m; every version but the current one has a "?versionNumber=" URL.
        /// </summary>
        private List<FileVersionInfo> VersionsOf(AlfrescoServer server, AlfrescoNode node, string siteUrl, string destItemUrlFromList)
        {
            string nodeUrl = (siteUrl ?? string.Empty).TrimEnd('/') + server.PathOf(node) + "/" + node.Name;
            // One parentless model of the node is shared as Item by every version.
            var sourceNode = ToNode(server, node, false);
            var versions = new List<FileVersionInfo>();
            for (int i = 0; i < node.Versions.Count; i++)
            {
                var version = node.Versions[i];
                // Each label must have the form "M.m". A label without a dot, or with parts that
                // are not integers, throws here or on the next line.
                var parts = version.Label.Split('.');
                // Example: "2.1" gives VersionNumber 2*512+1 = 1025 and is a minor version, while
                // "3.0" gives 1536 and is major. FileVersion is the label parsed as a double, so
                // "2.10" and "2.1" both give 2.1 while their VersionNumbers are 1034 and 1025.
                int major = int.Parse(parts[0], CultureInfo.InvariantCulture), minor = int.Parse(parts[1], CultureInfo.InvariantCulture);
                // The last version in the list is current; it gets the plain URL, and every other
                // version gets a versionNumber query.
                bool current = i == node.Versions.Count - 1;
                // Inserting at index 0 reverses the order, so the newest version comes first and
                // the oldest last.
                versions.Insert(0, new FileVersionInfo
                {
                    FileId = node.Id,
                    FileUrl = current ? nodeUrl : $"{nodeUrl}?versionNumber={version.Label}",
                    FileExtension = System.IO.Path.GetExtension(node.Name),
                    FileVersion = double.Parse(version.Label, CultureInfo.InvariantCulture),
                    VersionNumber = major * 512 + minor,
                    IsMajorVersion = minor == 0,
                    IsFirstVersion = i == 0,
                    IsLastVersion = current,
                    VersionComment = version.Comment,
                    ModifieddAteInAlfresco = version.ModifiedAt,
                    ModifiedDateOfSrc = version.ModifiedAt.ToString("o", CultureInfo.InvariantCulture),
                    SrcFileAbsoluteUrl = nodeUrl,
                    DestItemUrlFromList = destItemUrlFromList,
                    DestFileAbsoluteUrl = destItemUrlFromList,
                    Item = sourceNode,
                    AuthorInfo = new List<SKListItemFieldInfo>
                    {
                        new SKListItemFieldInfo("Editor", "User", "User", DisplayNameOf(server, version.ModifiedBy)),
                        new SKListItemFieldInfo("Modified", "DateTime", "DateTime", version.ModifiedAt.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))
                    },
                    FieldInfo = new List<SKListItemFieldInfo>(),
                    ModerationInfo = new List<SKListItemFieldInfo>()
                });
            }
            // An empty Versions list gives an empty list here.
            return versions;
        }

        private static string DisplayNameOf(AlfrescoServer server, string userId)
        {
            // Ids match with case ignored. An unknown id, or a person with no names, falls back to
            // the id itself.
            var person = server.People.FirstOrDefault(p => string.Equals(p.Id, userId, StringComparison.OrdinalIgnoreCase));
            if (person == null)
                return userId;
            string name = string.Join(" ", new[] { person.FirstName, person.LastName }.Where(s => !string.IsNullOrEmpty(s)));
            return string.IsNullOrEmpty(name) ? userId : name;
        }

        /// <summary>The model of a repository node; with withParent its parent comes too (without its own parent).</summary>
        private static Node ToNode(AlfrescoServer server, AlfrescoNode node, bool withParent)
        {
            // A parent id not found in Nodes leaves Parent null. The parent is converted with
            // withParent false, so the chain stops after one level.
            var parent = withParent && node.ParentId != null ? server.Nodes.FirstOrDefault(n => n.Id == node.ParentId) : null;
            // IsFolder is true only for cm:folder, so st:site and st:sites nodes are not folders
            // here. ContentInfo is set only for cm:content, sized by the last version's bytes.
            // Properties is a new dictionary, so changes to the model leave the repository node's
            // dictionary as it is.
            return new Node
            {
                Id = node.Id,
                Name = node.Name,
                NodeType = node.NodeType,
                IsFolder = node.NodeType == "cm:folder",
                Title = node.Title,
                Description = node.Description,
                Path = new Path { Name = server.PathOf(node) },
                Parent = parent == null ? null : ToNode(server, parent, false),
                ContentInfo = node.NodeType == "cm:content" ? new ContentInfo { MimeType = node.MimeType, SizeInBytes = node.Versions.LastOrDefault()?.Content?.LongLength ?? 0 } : null,
                CreatedByUser = new UserInfo { Id = node.CreatedBy, DisplayName = DisplayNameOf(server, node.CreatedBy) },
                ModifiedByUser = new UserInfo { Id = node.ModifiedBy, DisplayName = DisplayNameOf(server, node.ModifiedBy) },
                CreatedAt = node.CreatedAt.ToString("o", CultureInfo.InvariantCulture),
                ModifiedAt = node.ModifiedAt.ToString("o", CultureInfo.InvariantCulture),
                Properties = new Dictionary<string, object>(node.Properties)
            };
        }

        public void Dispose()
        {
            // Only the token is dropped. The connection stays, so a later call logs in again with
            // it.
            Token = null;
        }
    }
}
