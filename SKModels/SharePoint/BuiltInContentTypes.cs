/*
 * Maps each content type id SharePoint defines to its display name, for telling whether an id is
 * one of the built-in ones. Ids nest, since a child extends its parent's id: "0x0101" Document
 * sits under "0x01" Item, and "0x0120D5" Document Set sits under "0x0120" Folder. Dropping the
 * last two hex digits, as SKContentTypeId.Parent does for short ids, turns "0x0120D5" into
 * "0x0120".
 */
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// The content types SharePoint itself defines (id -> name): a list content type deriving
    /// straight from one of them maps onto a destination one deriving from the same parent.
    /// </summary>
    public static class BuiltInContentTypes
    {
        /// <summary>
        /// The OrdinalIgnoreCase comparer makes "0x0120d5" find the same entry as "0x0120D5". The
        /// indexer throws KeyNotFoundException for an id not listed, so TryGetValue or ContainsKey
        /// suits custom ids, such as "0x0100" followed by a GUID.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> SharePointBuiltInContentTypes =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "0x01", "Item" },
                { "0x0101", "Document" },
                { "0x010100", "Unknown Document Type" },
                { "0x010101", "Form" },
                { "0x010102", "Picture" },
                { "0x010105", "Master Page" },
                { "0x010108", "Wiki Page" },
                { "0x010109", "Basic Page" },
                { "0x01010901", "Web Part Page" },
                { "0x01010A", "Link to a Document" },
                { "0x01010B", "Dublin Core Columns" },
                { "0x0102", "Event" },
                { "0x0103", "Issue" },
                { "0x0104", "Announcement" },
                { "0x0105", "Link" },
                { "0x0106", "Contact" },
                { "0x0107", "Message" },
                { "0x0108", "Task" },
                { "0x0109", "Workflow History" },
                { "0x010A", "Person" },
                { "0x010B", "SharePointGroup" },
                { "0x010C", "DomainGroup" },
                { "0x0110", "Post" },
                { "0x0111", "Comment" },
                { "0x0116", "Far East Contact" },
                { "0x0120", "Folder" },
                { "0x012001", "RootOfList" },
                { "0x012002", "Discussion" },
                { "0x0120D5", "Document Set" }
            };
    }
}
