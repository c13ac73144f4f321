/*
 * Describes a content type by its identifier, name and group, holding the fields it contains.
 */
namespace Cyrenex.SPMigrator.Connectors.Models
{
    using System.Collections.Generic;


    public class SCContentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        /// <summary>
        /// Starts as an empty list, so fields can be added without a null check.
        /// </summary>
        public List<SCField> Fields = new List<SCField>(); //of SCField
    }
}
