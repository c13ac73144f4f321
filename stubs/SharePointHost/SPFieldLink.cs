// Stand-in for a content type's field link: the column (by id and internal name) that the
// content type carries, and whether it is required or hidden in the content type's forms.
using System;

namespace SharePointHost
{
    public class SPFieldLink
    {
        public Guid FieldId { get; set; }
        /// <summary>The internal name of the linked column.</summary>
        public string Name { get; set; }
        public bool Required { get; set; }
        public bool Hidden { get; set; }
    }
}
