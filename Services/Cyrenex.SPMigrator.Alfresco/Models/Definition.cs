using System.Collections.Generic;

namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>A node's definition as the repository reports it (include=definition): the properties its type and aspects give it.</summary>
    public class Definition
    {
        public List<Property> Properties { get; set; } = new List<Property>();
    }
}
