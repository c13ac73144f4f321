using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.MessageType
{
    /// <summary>
    /// The options of an import of a spreadsheet's rows into a list, as the import options dialog
    /// answers them to the screen named by ViewModelId (and a scheduled job keeps them).
    /// </summary>
    public class ImportExcelOptionsMessage
    {
        public Guid ViewModelId { get; set; }
        /// <summary>The sheet read, and the list content type (id, name) its rows become.</summary>
        public string Sheet { get; set; }
        public KeyValuePair<string, string> ContentType { get; set; }
        /// <summary>The first rows skipped (0: none).</summary>
        public int LowerLimit { get; set; }
        /// <summary>Each list column with the sheet columns mapped onto it.</summary>
        public List<SKFieldMappingInfo> FileSystemColumnMappings { get; set; }
        /// <summary>Whether every item, or the first DeleteNRecords, of the list are deleted before the import.</summary>
        public bool DeleteAllRecords { get; set; }
        public int DeleteNRecords { get; set; }
        public bool IsTurboEnabled { get; set; }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get; set; }
        /// <summary>The sheet column whose value recognises an item already in the list.</summary>
        public string BehaviourColumn { get; set; }
        /// <summary>Whether the files named in AttachmentColumn are attached to the items.</summary>
        public bool CanImportAttachments { get; set; }
        public string AttachmentColumn { get; set; }
        public bool HasAllRequiredColsAreMapped { get; set; }
        /// <summary>Whether rows are added one after another in the sheet's order.</summary>
        public bool IsInsertInOrder { get; set; }
    }
}
