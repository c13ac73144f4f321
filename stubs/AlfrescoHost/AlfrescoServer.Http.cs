// Stand-in for an Alfresco repository's REST API (the public API, version 1): it is not Alfresco. It
// listens at the repository's address on this machine and answers, from the nodes and aspect
// definitions the repository holds, the calls the Alfresco service makes over HTTP: a node's
// children page by page (GET .../nodes/{id|-root-}/children) and an aspect's definition
// (GET .../aspects/{id}). Requests carry a ticket from Login as HTTP Basic authorization.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace AlfrescoHost
{
    public partial class AlfrescoServer
    {
        private const string ApiPath = "/api/-default-/public/alfresco/versions/1/";
        private HttpListener _listener;

        /// <summary>The content model's aspects, by id; the common ones are there from the start.</summary>
        public Dictionary<string, AlfrescoAspectDefinition> Aspects { get; } = new Dictionary<string, AlfrescoAspectDefinition>(StringComparer.OrdinalIgnoreCase)
        {
            ["cm:titled"] = new AlfrescoAspectDefinition("cm:titled", "Titled", ("cm:title", "Title", "d:mltext"), ("cm:description", "Description", "d:mltext")),
            ["cm:auditable"] = new AlfrescoAspectDefinition("cm:auditable", "Auditable", ("cm:created", "Created", "d:datetime"), ("cm:creator", "Creator", "d:text"),
                ("cm:modified", "Modified", "d:datetime"), ("cm:modifier", "Modifier", "d:text")),
            ["cm:author"] = new AlfrescoAspectDefinition("cm:author", "Author", ("cm:author", "Author", "d:text")),
            ["cm:taggable"] = new AlfrescoAspectDefinition("cm:taggable", "Taggable"),
            ["cm:versionable"] = new AlfrescoAspectDefinition("cm:versionable", "Versionable", ("cm:versionLabel", "Version Label", "d:text")),
            ["cm:attachable"] = new AlfrescoAspectDefinition("cm:attachable", "Attachable")
        };

        /// <summary>Every REST request seen, as "METHOD path?query".</summary>
        public List<string> Requests { get; } = new List<string>();

        private void StartListening()
        {
            if (!Uri.TryCreate(BaseUrl, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttp)
                return;
            _listener = new HttpListener();
            _listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        private void StopListening()
        {
            try { _listener?.Stop(); _listener?.Close(); } catch (ObjectDisposedException) { }
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Dispatch(ctx); }
                catch (WebException ex) when (ex.Message.Contains("(404)")) { Reply(ctx, 404, Error(404, ex.Message)); }
                catch (Exception ex) { Reply(ctx, 500, Error(500, ex.Message)); }
            }
        }

        private void Dispatch(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            lock (SyncRoot)
                Requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);
            string basePath = new Uri(BaseUrl).AbsolutePath.TrimEnd('/') + ApiPath;
            // Only GET requests on the two routes below are answered here, and every other method
            // or route gets 404, whereas the real Alfresco API serves many more operations.
            if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || ctx.Request.HttpMethod != "GET")
            {
                Reply(ctx, 404, Error(404, "Not found"));
                return;
            }
            // The ticket comes base64-encoded as Basic authorization (or as alf_ticket).
            string ticket = ctx.Request.QueryString["alf_ticket"];
            string auth = ctx.Request.Headers["Authorization"];
            if (ticket == null && auth != null && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try { ticket = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))); }
                catch (FormatException) { }
            }
            try { CheckTicket(ticket); }
            catch (WebException)
            {
                Reply(ctx, 401, Error(401, "Authentication failed"));
                return;
            }

            var parts = path.Substring(basePath.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            var include = (ctx.Request.QueryString["include"] ?? string.Empty).Split(',');
            if (parts.Length == 3 && parts[0] == "nodes" && parts[2] == "children")
            {
                // Only the -root- alias is understood here; Alfresco's -my- and -shared- aliases
                // reach GetNode as ids and end in a 404.
                var parent = parts[1] == "-root-" ? CompanyHome : GetNode(parts[1]);
                int skip = int.TryParse(ctx.Request.QueryString["skipCount"], out var s) ? s : 0;
                int max = int.TryParse(ctx.Request.QueryString["maxItems"], out var m) ? m : 100;
                JObject reply;
                lock (SyncRoot)
                {
                    var children = Children(parent.Id);
                    var page = children.Skip(skip).Take(max).ToList();
                    reply = new JObject
                    {
                        ["list"] = new JObject
                        {
                            ["pagination"] = new JObject
                            {
                                ["count"] = page.Count, ["hasMoreItems"] = skip + page.Count < children.Count,
                                ["totalItems"] = children.Count, ["skipCount"] = skip, ["maxItems"] = max
                            },
                            ["entries"] = new JArray(page.Select(n => new JObject { ["entry"] = Entry(n, include) }))
                        }
                    };
                }
                Reply(ctx, 200, reply);
                return;
            }
            if (parts.Length == 2 && parts[0] == "aspects")
            {
                AlfrescoAspectDefinition aspect;
                lock (SyncRoot)
                    Aspects.TryGetValue(parts[1], out aspect);
                if (aspect == null)
                    Reply(ctx, 404, Error(404, $"The entity with id: {parts[1]} was not found"));
                else
                    Reply(ctx, 200, new JObject { ["entry"] = new JObject { ["id"] = aspect.Id, ["title"] = aspect.Title, ["properties"] = PropertiesOf(aspect) } });
                return;
            }
            Reply(ctx, 404, Error(404, "Not found"));
        }

        /// <summary>The aspects a node has: those applied to it and those its data implies.</summary>
        private static List<string> AspectsOf(AlfrescoNode node)
        {
            var aspects = new List<string> { "cm:auditable" };
            if (node.Title != null || node.Description != null)
                aspects.Add("cm:titled");
            if (node.Tags.Count > 0)
                aspects.Add("cm:taggable");
            if (node.Versions.Count > 0)
                aspects.Add("cm:versionable");
            aspects.AddRange(node.AspectNames.Where(a => !aspects.Contains(a)));
            return aspects;
        }

        private JObject Entry(AlfrescoNode node, string[] include)
        {
            // isFile is true here only when NodeType is exactly cm:content, whereas Alfresco also
            // reports it for subtypes of cm:content.
            var entry = new JObject
            {
                ["id"] = node.Id, ["name"] = node.Name, ["nodeType"] = node.NodeType, ["parentId"] = node.ParentId,
                ["isFolder"] = node.IsFolder, ["isFile"] = node.NodeType == "cm:content",
                ["createdAt"] = node.CreatedAt.ToString("o", CultureInfo.InvariantCulture), ["modifiedAt"] = node.ModifiedAt.ToString("o", CultureInfo.InvariantCulture),
                ["createdByUser"] = User(node.CreatedBy), ["modifiedByUser"] = User(node.ModifiedBy)
            };
            if (node.NodeType == "cm:content")
                entry["content"] = new JObject { ["mimeType"] = node.MimeType, ["sizeInBytes"] = node.Versions.LastOrDefault()?.Content?.LongLength ?? 0 };
            if (include.Contains("path"))
                entry["path"] = new JObject { ["name"] = PathOf(node), ["isComplete"] = true };
            if (include.Contains("aspectNames"))
                entry["aspectNames"] = new JArray(AspectsOf(node));
            if (include.Contains("properties"))
            {
                var properties = new JObject();
                if (node.Title != null) properties["cm:title"] = node.Title;
                if (node.Description != null) properties["cm:description"] = node.Description;
                foreach (var property in node.Properties)
                    properties[property.Key] = ToToken(property.Value);
                entry["properties"] = properties;
            }
            if (include.Contains("definition"))
            {
                var definitions = AspectsOf(node).Where(Aspects.ContainsKey).Select(a => Aspects[a]);
                entry["definition"] = new JObject { ["properties"] = new JArray(definitions.SelectMany(PropertiesOf)) };
            }
            return entry;
        }

        private JObject User(string id)
        {
            var person = People.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
            string name = person == null ? id : string.Join(" ", new[] { person.FirstName, person.LastName }.Where(n => !string.IsNullOrEmpty(n)));
            return new JObject { ["id"] = id, ["displayName"] = string.IsNullOrEmpty(name) ? id : name };
        }

        private static JArray PropertiesOf(AlfrescoAspectDefinition aspect)
            => new JArray(aspect.Properties.Select(p => new JObject { ["id"] = p.Id, ["title"] = p.Title, ["dataType"] = p.DataType, ["isMultiValued"] = p.IsMultiValued }));

        private static JToken ToToken(object value)
        {
            if (value is DateTimeOffset when)
                return when.ToString("o", CultureInfo.InvariantCulture);
            if (value is IEnumerable list && !(value is string))
                return new JArray(list.Cast<object>().Select(ToToken));
            return value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        /// <summary>
        /// Error bodies carry only statusCode and briefSummary, whereas Alfresco's also carry
        /// fields such as errorKey, stackTrace and descriptionURL.
        /// </summary>
        private static JObject Error(int status, string message)
            => new JObject { ["error"] = new JObject { ["statusCode"] = status, ["briefSummary"] = message } };

        private static void Reply(HttpListenerContext ctx, int status, JObject body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    /// <summary>An aspect of the content model and the properties it adds.</summary>
    public class AlfrescoAspectDefinition
    {
        public AlfrescoAspectDefinition(string id, string title, params (string Id, string Title, string DataType)[] properties)
        {
            Id = id;
            Title = title;
            Properties = properties.Select(p => new AlfrescoPropertyDefinition { Id = p.Id, Title = p.Title, DataType = p.DataType }).ToList();
        }

        public string Id { get; }
        public string Title { get; }
        public List<AlfrescoPropertyDefinition> Properties { get; }
    }

    public class AlfrescoPropertyDefinition
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string DataType { get; set; }
        public bool IsMultiValued { get; set; }
    }
}
