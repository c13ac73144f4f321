namespace Cyrenex.SPMigrator.SKModels.Mapping
{
    /// <summary>
    /// A content type as the mapping dialogs show and save it: its name, its id as text
    /// ("0x01", "0x0120" ...) and whether it is an item type (not a folder type).
    /// </summary>
    public class VMContentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsItem { get; set; }

        /// <summary>Whether a source content type is mapped onto it (set by the dialogs' automatic matching).</summary>
        public bool IsMapped { get; set; }
    }
}
