namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// One of SharePoint's base permissions (e.g. "Add Items"), which a permission level is made of;
    /// Category is the group SharePoint lists it under: "List", "Site" or "Personal".
    /// </summary>
    public class SKBasePermissionInfo
    {
        /// <summary>The permission's key (e.g. AddListItems).</summary>
        public string Key { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
