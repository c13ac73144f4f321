using System;
using System.Runtime.Serialization;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Identifier of a content type (its hexadecimal string, e.g. "0x0101"). A child's id is its
    /// parent's followed by two hex digits, or by "00" and a GUID's 32 hex digits.
    /// </summary>
    public class SKContentTypeId
    {
        private const string Root = "0x";
        private const string FolderId = "0x0120";

        public SKContentTypeId()
        {
        }

        public SKContentTypeId(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        /// <summary>Whether the content type is Folder or derives from it.</summary>
        [IgnoreDataMember]
        public bool IsFolder => Value != null && Value.StartsWith(FolderId, StringComparison.OrdinalIgnoreCase);

        /// <summary>The id of the content type this one derives from ("0x" is its own parent).</summary>
        [IgnoreDataMember]
        public SKContentTypeId Parent
        {
            get
            {
                var value = Value ?? Root;
                if (value.Length > Root.Length + 34 && value.Substring(value.Length - 34, 2) == "00")
                    return new SKContentTypeId(value.Substring(0, value.Length - 34));
                if (value.Length >= Root.Length + 2)
                    return new SKContentTypeId(value.Substring(0, value.Length - 2));
                return new SKContentTypeId(Root);
            }
        }
    }
}
