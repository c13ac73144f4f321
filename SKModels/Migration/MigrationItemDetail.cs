using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>
    /// Standard details of a report row; the description is the text written.
    /// </summary>
    public enum MigrationItemDetail
    {
        [Description("Migrated successfully.")]
        Default,
        [Description("Multiple items were found in the destination with the same name.")]
        MultipleItemsFoundinDestinationwithSameName,
        [Description("Cannot update the item, because several items in the destination match it.")]
        CannotUpdateDuplicateItems
    }
}
