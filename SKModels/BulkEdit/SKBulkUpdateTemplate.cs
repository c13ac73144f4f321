using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Mapping;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A bulk metadata edit as the templates dialog gives it (and saves it by name): the list's content
    /// types with the values to set on their columns, and for an import the sheet the values come from.
    /// </summary>
    public class SKBulkUpdateTemplate
    {
        public string Name { get; set; }
        public string ListId { get; set; }
        public string SheetName { get; set; }
        public List<SKContentTypeAndItsFields> ContentTypeAndItsFields { get; set; } = new List<SKContentTypeAndItsFields>();
    }
}
