// Stand-in for an Alfresco repository. It is not Alfresco: it holds a node tree under "Company
// Home" (folders, content with versions, links), node properties, tags, permissions and people in
// memory, issues tickets, and answers the requests the Alfresco service makes. A repository is
// started at a base address chosen by the caller; the service finds it from the connection's URL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace AlfrescoHost
{
    public partial class AlfrescoServer
    {
        private static readonly Dictionary<string, AlfrescoServer> Running = new Dictionary<string, AlfrescoServer>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _tickets = new List<string>();
        private int _nextId = 1;

        public object SyncRoot { get; } = new object();
        public string BaseUrl { get; }
        public List<AlfrescoNode> Nodes { get; } = new List<AlfrescoNode>();
        public List<AlfrescoPersonRecord> People { get; } = new List<AlfrescoPersonRecord>();
        public AlfrescoNode CompanyHome { get; }
        /// <summary>Accounts that may log in (user id, password).</summary>
        public Dictionary<string, string> Accounts { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private AlfrescoServer(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            CompanyHome = new AlfrescoNode { Id = NewId(), Name = "Company Home", NodeType = "cm:folder" };
            Nodes.Add(CompanyHome);
        }

        public static AlfrescoServer Start(string baseUrl)
        {
            var server = new AlfrescoServer(baseUrl);
            lock (Running)
                Running[AuthorityOf(baseUrl)] = server;
            server.StartListening();
            return server;
        }

        public void Stop()
        {
            StopListening();
            lock (Running)
            {
                string key = AuthorityOf(BaseUrl);
                if (Running.TryGetValue(key, out var s) && s == this)
                    Running.Remove(key);
            }
        }

        /// <summary>The repository answering for url's authority; an unknown address fails like a refused connection.</summary>
        public static AlfrescoServer At(string url)
        {
            lock (Running)
            {
                if (!string.IsNullOrEmpty(url) && Running.TryGetValue(AuthorityOf(url), out var server))
                    return server;
            }
            throw new WebException($"Unable to connect to the remote server ({url})", WebExceptionStatus.ConnectFailure);
        }

        private static string AuthorityOf(string url)
            => Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : url ?? string.Empty;

        private string NewId() => Guid.NewGuid().ToString("d");

        /// <summary>
        /// Issues a ticket. With no accounts defined every caller is admitted; otherwise the user
        /// and password must match an account, or a 403 WebException is thrown.
        /// </summary>
        public string Login(string userId, string password)
        {
            lock (SyncRoot)
            {
                if (Accounts.Count > 0 && !(userId != null && Accounts.TryGetValue(userId, out var pwd) && pwd == password))
                    throw new WebException("The remote server returned an error: (403) Forbidden.", WebExceptionStatus.ProtocolError);
                string ticket = "TICKET_" + Guid.NewGuid().ToString("N");
                _tickets.Add(ticket);
                return ticket;
            }
        }

        public void CheckTicket(string ticket)
        {
            lock (SyncRoot)
                if (ticket == null || !_tickets.Contains(ticket))
                    throw new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
        }

        public AlfrescoNode GetNode(string id)
        {
            lock (SyncRoot)
                return Nodes.FirstOrDefault(n => n.Id == id) ?? throw new WebException($"The remote server returned an error: (404) Not Found. Node {id}", WebExceptionStatus.ProtocolError);
        }

        public List<AlfrescoNode> Children(string parentId)
        {
            lock (SyncRoot)
                return Nodes.Where(n => n.ParentId == parentId).ToList();
        }

        /// <summary>Path of the node's parent, "/Company Home/..." (the path Alfresco reports for a node).</summary>
        public string PathOf(AlfrescoNode node)
        {
            lock (SyncRoot)
            {
                var names = new List<string>();
                var parent = node.ParentId == null ? null : Nodes.FirstOrDefault(n => n.Id == node.ParentId);
                while (parent != null)
                {
                    names.Insert(0, parent.Name);
                    parent = parent.ParentId == null ? null : Nodes.FirstOrDefault(n => n.Id == parent.ParentId);
                }
                return "/" + string.Join("/", names);
            }
        }

        /// <summary>The node at a path such as "/Company Home/Sites/hr/documentLibrary/a.txt".</summary>
        public AlfrescoNode GetNodeByPath(string path)
        {
            lock (SyncRoot)
            {
                var node = CompanyHome;
                foreach (var part in (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).SkipWhile(p => p == CompanyHome.Name))
                {
                    node = Nodes.FirstOrDefault(n => n.ParentId == node.Id && n.Name.Equals(part, StringComparison.OrdinalIgnoreCase));
                    if (node == null)
                        return null;
                }
                return node;
            }
        }

        public AlfrescoNode AddFolder(AlfrescoNode parent, string name, string createdBy = "admin", DateTimeOffset? created = null)
        {
            lock (SyncRoot)
            {
                var node = new AlfrescoNode
                {
                    Id = NewId(), Name = name, NodeType = "cm:folder", ParentId = parent.Id,
                    CreatedBy = createdBy, ModifiedBy = createdBy, CreatedAt = created ?? DateTimeOffset.UtcNow, ModifiedAt = created ?? DateTimeOffset.UtcNow
                };
                Nodes.Add(node);
                return node;
            }
        }

        /// <summary>Adds a content node with its first version (label 1.0).</summary>
        public AlfrescoNode AddContent(AlfrescoNode parent, string name, string mimeType, byte[] content, string createdBy = "admin", DateTimeOffset? created = null)
        {
            lock (SyncRoot)
            {
                var when = created ?? DateTimeOffset.UtcNow;
                var node = new AlfrescoNode
                {
                    Id = NewId(), Name = name, NodeType = "cm:content", ParentId = parent.Id, MimeType = mimeType,
                    CreatedBy = createdBy, ModifiedBy = createdBy, CreatedAt = when, ModifiedAt = when
                };
                node.Versions.Add(new AlfrescoVersion { Label = "1.0", Content = content, ModifiedBy = createdBy, ModifiedAt = when });
                Nodes.Add(node);
                return node;
            }
        }

        /// <summary>Adds a new version to a content node: the next major (2.0) or minor (1.1) label.</summary>
        public AlfrescoVersion AddVersion(AlfrescoNode node, byte[] content, bool major, string comment = null, string modifiedBy = "admin", DateTimeOffset? modified = null)
        {
            lock (SyncRoot)
            {
                var last = node.Versions.Last().Label.Split('.');
                int maj = int.Parse(last[0]), min = int.Parse(last[1]);
                var version = new AlfrescoVersion
                {
                    Label = major ? $"{maj + 1}.0" : $"{maj}.{min + 1}", Content = content, Comment = comment,
                    ModifiedBy = modifiedBy, ModifiedAt = modified ?? DateTimeOffset.UtcNow
                };
                node.Versions.Add(version);
                node.ModifiedBy = version.ModifiedBy;
                node.ModifiedAt = version.ModifiedAt;
                return version;
            }
        }

        public AlfrescoPersonRecord AddPerson(string id, string firstName, string lastName, string email)
        {
            lock (SyncRoot)
            {
                var person = new AlfrescoPersonRecord { Id = id, FirstName = firstName, LastName = lastName, Email = email };
                People.Add(person);
                return person;
            }
        }
    }

    public class AlfrescoNode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>cm:folder, cm:content, app:filelink, app:folderlink ...</summary>
        public string NodeType { get; set; }
        public string ParentId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string MimeType { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset ModifiedAt { get; set; }
        public bool IsFolder => NodeType == "cm:folder" || NodeType == "app:folderlink";
        /// <summary>Properties by qualified name ("cm:title", "cm:author" ...).</summary>
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public List<string> Tags { get; } = new List<string>();
        /// <summary>Versions, oldest first; the last is the current content.</summary>
        public List<AlfrescoVersion> Versions { get; } = new List<AlfrescoVersion>();
        public bool IsInheritanceEnabled { get; set; } = true;
        public List<AlfrescoPermission> LocallySet { get; } = new List<AlfrescoPermission>();
        /// <summary>Aspects applied to the node besides those its data implies (cm:auditable, cm:titled, cm:taggable, cm:versionable).</summary>
        public List<string> AspectNames { get; } = new List<string>();
    }

    public class AlfrescoVersion
    {
        public string Label { get; set; }
        public byte[] Content { get; set; }
        public string Comment { get; set; }
        public string ModifiedBy { get; set; }
        public DateTimeOffset ModifiedAt { get; set; }
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    public class AlfrescoPermission
    {
        /// <summary>A user id, or "GROUP_name" for a group.</summary>
        public string AuthorityId { get; set; }
        /// <summary>The role, e.g. SiteManager, Collaborator, Consumer.</summary>
        public string Name { get; set; }
    }

    public class AlfrescoPersonRecord
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }
}
