namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The step a permission read is made for; only Migrate raises a permission error tag.
    /// The migration screens name the steps of their runs with it as well: a copy, a pre-check, a
    /// post-check, an inventory, an import or export. A step they spell several ways is one value
    /// (aliases at the end): Migration = Migrate; Precheck, PreMigrate, PreMigration,
    /// PreMigrationCheck = PreCheck; PostMigration, PostMigrationCheck(s) = PostCheck.
    /// </summary>
    public enum ActionType
    {
        Migrate,
        MigrateFile,
        File,
        Group,
        Copy,
        CopyMigration,
        CopyPreMigration,
        CopyEverythingToSp,
        PostCopy,
        PreCheck,
        PostCheck,
        Import,
        Export,
        Inventory,
        InventoryAllItems,
        InventoryOnly,
        Synchronize,
        TransferSiteCollection,
        Restore,
        Reconcile,
        Verify,
        Content,
        Migration = Migrate,
        Precheck = PreCheck,
        PreMigrate = PreCheck,
        PreMigration = PreCheck,
        PreMigrationCheck = PreCheck,
        PostMigration = PostCheck,
        PostMigrationCheck = PostCheck,
        PostMigrationChecks = PostCheck
    }
}
