using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A SharePoint content type: its id and name.
    /// </summary>
    public class SKContentTypeBase
    {
        public SKContentTypeId Id { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        /// <summary>The web (or list) the content type was read from.</summary>
        public Uri Scope { get; set; }
        /// <summary>True for the content types SharePoint ships (Item, Document, Folder ...).</summary>
        public bool IsBuiltIn { get; set; }
        /// <summary>The web the content type belongs to.</summary>
        public SKWeb Web { get; set; }
        /// <summary>The columns the content type's field links name, with each link's Required.</summary>
        public List<SKField> Fields { get; set; }

        private bool? isFolder;
        /// <summary>Whether it is Folder or derives from it: read from the id unless set.</summary>
        public bool IsFolder
        {
            get => isFolder ?? Id?.IsFolder ?? false;
            set => isFolder = value;
        }
    }
}
