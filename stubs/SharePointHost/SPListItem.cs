// Stand-in for a SharePoint list item (folder, file or plain item) with its field values, its
// version history, its check-out state and its role assignments, held in memory by the SharePoint
// stand-in server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SharePointHost
{
    public class SPListItem
    {
        public SPList List { get; }
        public int Id { get; }
        public bool IsFolder { get; }
        /// <summary>Server-relative URL of a folder or file; null for a plain list item.</summary>
        public string ServerRelativeUrl { get; }
        public string Name => ServerRelativeUrl?.Substring(ServerRelativeUrl.LastIndexOf('/') + 1) ?? Values.GetValueOrDefault("Title");
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public SPFile File { get; set; }
        /// <summary>Versions, oldest first; the last one is the current version.</summary>
        public List<SPItemVersion> Versions { get; } = new List<SPItemVersion>();
        public int UIVersion => Versions.Count == 0 ? 0 : Versions[Versions.Count - 1].Id;
        public bool HasUniqueRoleAssignments { get; set; }
        public List<SPRoleAssignment> RoleAssignments { get; } = new List<SPRoleAssignment>();
        public bool IsRecord { get; set; }
        /// <summary>Files attached to a list item, by name (libraries have none).</summary>
        public Dictionary<string, byte[]> Attachments { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        internal SPListItem(SPList list, int id, bool isFolder, string serverRelativeUrl)
        {
            List = list;
            Id = id;
            IsFolder = isFolder;
            ServerRelativeUrl = serverRelativeUrl;
        }

        private object Sync => List.Web.Server.SyncRoot;

        /// <summary>Records the current content and values as version id.</summary>
        internal void SnapshotVersion(int id, string comment)
        {
            Versions.Add(new SPItemVersion
            {
                Id = id,
                Content = File?.Content,
                Comment = comment,
                Values = new Dictionary<string, string>(Values, StringComparer.OrdinalIgnoreCase)
            });
        }

        internal void OverwriteCurrentVersion(string comment)
        {
            if (Versions.Count == 0)
            {
                SnapshotVersion(List.EnableVersioning && List.EnableMinorVersions ? 1 : 512, comment);
                return;
            }
            var current = Versions[Versions.Count - 1];
            current.Content = File?.Content;
            current.Comment = comment ?? current.Comment;
            current.Values = new Dictionary<string, string>(Values, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Sets field values; on a checked-out file they go to the draft, otherwise to the current version too.</summary>
        public void SetValues(IEnumerable<KeyValuePair<string, string>> values)
        {
            lock (Sync)
            {
                foreach (var v in values)
                    Values[v.Key] = v.Value;
                if (File == null || !File.CheckedOut)
                {
                    var current = Versions.LastOrDefault();
                    if (current != null)
                        foreach (var v in values)
                            current.Values[v.Key] = v.Value;
                }
            }
        }

        /// <summary>Checks the file out; false when it is already checked out or is no file.</summary>
        public bool CheckOut()
        {
            lock (Sync)
            {
                if (File == null || File.CheckedOut)
                    return false;
                File.CheckedOut = true;
                return true;
            }
        }

        /// <summary>
        /// Checks the file in. A major check-in adds the next major version. Otherwise an overwrite
        /// check-in replaces the current version and a minor check-in adds the next minor version
        /// (refused when the list has no minor versions). Without versioning every check-in
        /// replaces the current version.
        /// </summary>
        public void CheckIn(string comment, CheckInType type)
        {
            lock (Sync)
            {
                if (File == null || !File.CheckedOut)
                    throw new InvalidOperationException($"The file {ServerRelativeUrl} is not checked out.");
                if (!List.EnableVersioning || type == CheckInType.Overwrite)
                    OverwriteCurrentVersion(comment);
                else if (type == CheckInType.Major)
                    SnapshotVersion(SPList.NextMajor(UIVersion), comment);
                else if (!List.EnableMinorVersions)
                    throw new InvalidOperationException("Minor versions are not enabled for this list.");
                else
                    SnapshotVersion(UIVersion + 1, comment);
                File.CheckedOut = false;
            }
        }

        /// <summary>Deletes a version from the history; the current version cannot be deleted.</summary>
        public bool DeleteVersion(int id)
        {
            lock (Sync)
            {
                var version = Versions.FirstOrDefault(v => v.Id == id);
                if (version == null || version == Versions[Versions.Count - 1])
                    return false;
                Versions.Remove(version);
                return true;
            }
        }

        public void BreakRoleInheritance()
        {
            lock (Sync)
            {
                HasUniqueRoleAssignments = true;
                RoleAssignments.Clear();
            }
        }

        public void AddRoleAssignment(SPPrincipal principal, string roleDefinition)
        {
            lock (Sync)
            {
                if (!List.Web.RoleDefinitions.Any(r => r.Equals(roleDefinition, StringComparison.OrdinalIgnoreCase)))
                    throw new InvalidOperationException($"Permission level '{roleDefinition}' does not exist in the web.");
                SPRoleAssignment.Grant(RoleAssignments, principal, roleDefinition);
            }
        }

        /// <summary>As SPWeb.RemoveRoleAssignment, on the item's own assignments.</summary>
        public bool RemoveRoleAssignment(SPPrincipal principal, IEnumerable<string> roleDefinitions = null)
        {
            lock (Sync)
            {
                return SPRoleAssignment.Revoke(RoleAssignments, principal, roleDefinitions);
            }
        }

        /// <summary>The item as a Lists web service row: a z:row element with one ows_ attribute per value.</summary>
        public XmlNode ToRow()
        {
            lock (Sync)
            {
                var doc = new XmlDocument();
                var row = doc.CreateElement("z", "row", "#RowsetSchema");
                row.SetAttribute("ows_ID", Id.ToString());
                row.SetAttribute("ows_FSObjType", IsFolder ? "1" : "0");
                row.SetAttribute("ows__UIVersion", UIVersion.ToString());
                if (!List.IsLibrary)
                    row.SetAttribute("ows_Attachments", Attachments.Count > 0 ? "1" : "0");
                foreach (var v in Values)
                    if (!v.Key.Equals("ID", StringComparison.OrdinalIgnoreCase))
                        row.SetAttribute("ows_" + v.Key, v.Value ?? string.Empty);
                doc.AppendChild(row);
                return row;
            }
        }
    }

    public enum CheckInType
    {
        Minor = 0,
        Major = 1,
        Overwrite = 2
    }

    public class SPFile
    {
        public byte[] Content { get; set; }
        public bool CheckedOut { get; set; }
    }

    public class SPItemVersion
    {
        /// <summary>major * 512 + minor.</summary>
        public int Id { get; set; }
        public string Label => $"{Id / 512}.{Id % 512}";
        public byte[] Content { get; set; }
        public string Comment { get; set; }
        public Dictionary<string, string> Values { get; set; }
    }

    public class SPRoleAssignment
    {
        public SPPrincipal Principal { get; set; }
        public List<string> Roles { get; } = new List<string>();

        /// <summary>Gives the principal the level among an object's assignments (its assignment is added when it has none).</summary>
        internal static void Grant(List<SPRoleAssignment> assignments, SPPrincipal principal, string role)
        {
            var assignment = assignments.FirstOrDefault(r => r.Principal == principal);
            if (assignment == null)
                assignments.Add(assignment = new SPRoleAssignment { Principal = principal });
            if (!assignment.Roles.Contains(role, StringComparer.OrdinalIgnoreCase))
                assignment.Roles.Add(role);
        }

        /// <summary>
        /// Takes the given levels (all of them when roleDefinitions is null) from the principal among an object's
        /// assignments; an assignment left with no level goes. False when the principal had none of them.
        /// </summary>
        internal static bool Revoke(List<SPRoleAssignment> assignments, SPPrincipal principal, IEnumerable<string> roleDefinitions)
        {
            var assignment = assignments.FirstOrDefault(r => r.Principal == principal);
            if (assignment == null)
                return false;
            int removed = roleDefinitions == null ? assignment.Roles.Count
                : assignment.Roles.RemoveAll(r => roleDefinitions.Contains(r, StringComparer.OrdinalIgnoreCase));
            if (roleDefinitions == null || assignment.Roles.Count == 0)
                assignments.Remove(assignment);
            return removed > 0;
        }

        /// <summary>A copy of the assignment, as an object breaking inheritance takes its parent's.</summary>
        public SPRoleAssignment Copy()
        {
            var copy = new SPRoleAssignment { Principal = Principal };
            copy.Roles.AddRange(Roles);
            return copy;
        }
    }

    internal static class DictionaryExtensions
    {
        public static string GetValueOrDefault(this Dictionary<string, string> d, string key) => d.TryGetValue(key, out var v) ? v : null;
    }
}
