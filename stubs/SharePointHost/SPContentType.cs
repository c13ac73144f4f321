// Stand-in for a SharePoint content type, of a web (a site content type) or of a list (a list
// content type, a child of the site content type it was added from): its id, name, group and
// the field links that say which columns it carries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharePointHost
{
    public class SPContentType
    {
        /// <summary>The hexadecimal id, e.g. "0x0101" for Document; a child's id starts with its parent's.</summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; set; }
        /// <summary>True for the content types SharePoint ships (Item, Document, Folder ...).</summary>
        public bool BuiltIn { get; set; }
        public List<SPFieldLink> FieldLinks { get; } = new List<SPFieldLink>();

        /// <summary>A copy with the given id and the same settings and field links.</summary>
        internal SPContentType CopyAs(string id)
        {
            var copy = new SPContentType { Id = id, Name = Name, Group = Group, Description = Description, Hidden = Hidden, BuiltIn = BuiltIn };
            copy.FieldLinks.AddRange(FieldLinks.Select(l => new SPFieldLink { FieldId = l.FieldId, Name = l.Name, Required = l.Required, Hidden = l.Hidden }));
            return copy;
        }

        /// <summary>A new child id under parentId: the parent's id, "00" and a guid.</summary>
        public static string ChildId(string parentId) => parentId + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant();
    }
}
