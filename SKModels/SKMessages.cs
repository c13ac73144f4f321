namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Texts written into the details of report rows.
    /// </summary>
    public static class SKMessages
    {
        /// <summary>{0}: the column compared, {1}: the item's value in it.</summary>
        public const string CopyNReplaceDuplicateItemsMsg = "An item with the same {0} '{1}' exists in the destination and could not be replaced, so the item was copied as a new item.";

        /// <summary>{0}: the destination path of the file.</summary>
        public const string MaximumFileSizeExceeded = "The file '{0}' exceeds the maximum file size SharePoint allows and was not uploaded.";

        public const string SuccessfulCopy = "Copied successfully.";

        public const string SuccessfulMerge = "Merged successfully.";
    }
}
