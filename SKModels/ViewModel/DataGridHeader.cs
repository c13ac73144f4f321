namespace Cyrenex.SPMigrator.SKModels.ViewModel
{
    /// <summary>
    /// A report grid column as the user arranged it: its header name and saved display position.
    /// </summary>
    public class DataGridHeader
    {
        public string Name { get; set; }
        public int ColumnIndex { get; set; }
    }
}
