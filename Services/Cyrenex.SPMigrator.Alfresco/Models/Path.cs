namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>A repository path such as "/Company Home/Sites/hr/documentLibrary".</summary>
    public class Path
    {
        public string Name { get; set; }
    }
}
