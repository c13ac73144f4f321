namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A source file or folder as the import steps handle it.
    /// </summary>
    public class SKFileSystemTree
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string NameWithOutExtension { get; set; }
        public string Extension { get; set; }
        public string Url { get; set; }
        public string FullUrl { get; set; }
        public string AbsoluteUrl { get; set; }
        public string SourceItemTitle { get; set; }
        public double Size { get; set; }
        public string Author { get; set; }
        /// <summary>Who last changed the item, where the source tells (a cloud item); else the author stands for it.</summary>
        public string Editor { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        /// <summary>Content type (or kind) of the source item; matched by name against mapped content types.</summary>
        public object Type { get; set; }
        /// <summary>ID of the folder holding the item (empty for a top-level item).</summary>
        public string ParentId { get; set; }
        public bool IsHidden { get; set; }
        /// <summary>A folder's file count and total bytes, filled for inventories and pre-checks.</summary>
        public int ItemsCount { get; set; }
        public double FolderSize { get; set; }
        /// <summary>Set when the folder (or one of its direct subfolders) could not be read during the walk.</summary>
        public bool IsError { get; set; }
    }
}
