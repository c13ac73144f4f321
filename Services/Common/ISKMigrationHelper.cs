using System;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Common
{
    /// <summary>
    /// Builds and updates report rows and does the URL and naming work the migrators share.
    /// </summary>
    public partial interface ISKMigrationHelper : IDisposable
    {
        /// <summary>
        /// A new report row for one object: its title and kind, the source and destination sites,
        /// the source and destination object ids, the source and destination paths, and the source
        /// item's own id and the destination web id when known.
        /// </summary>
        TransferredItem CreateItemDetails(string title, string objectType, SharePointSiteObject siteObject, MigrationConfigPackage migrationConfig,
            string sourceSiteUrl, string destinationSiteUrl, Guid? sourceObjectId = null, Guid? destinationObjectId = null,
            string sourceObjectPath = null, string destinationObjectPath = null, string sourceItemId = null, string destinationWebId = null);

        void ModifyItemDetails(TransferredItem item, MigrateAction action, ItemMigrationStatus status, string details);

        void ItemSuccessInitializer(TransferredItem item, string details = null);

        void ItemWarningInitializer(TransferredItem item, string details);

        void ItemErrorStatusInitializer(TransferredItem item, string details);

        void ItemSkipInitializer(string name, SharePointSiteObject siteObject, string location, TransferredItem item);

        void ItemAbortStatusInitializer(TransferredItem item);

        string GetEnumDescription(Enum value);

        /// <summary>A key made of the parts given, the same for the same parts whatever their case.</summary>
        string GetUniqueName(string prefix, string siteUrl, string objectId);

        string RandomString(int length);

        string UrlCombine(string url, string relativeUrl);

        string GetAbsoultePathFromUrl(string url, DecodeType decodeType);

        /// <summary>
        /// The URL with every folder or file name SharePoint refuses made acceptable: names ending
        /// in a reserved fragment ("_files", "-Dateien" ...) or in a period, and blocked extensions.
        /// </summary>
        string ReplaceFolderEndFragmentsAndBlockedTypes(string url, SharePointVersion spVersion);

        /// <summary>
        /// After a check (pre-check, post-check) of the named object: when the run's current report holds
        /// no warning or failure, adds one row saying so, so the report of a clean check is not empty.
        /// </summary>
        void AddNoWarningLogForMigrationReport(string sourceSiteUrl, string destinationSiteUrl, string name, SharePointSiteObject siteObject, ActionType actionType);
    }
}
