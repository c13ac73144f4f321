/*
 * Turns a MigrationStatus into the sentence shown to the user.
 */
using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static class StatusConverter
    {
        public static string ConvertMigrationStatus(MigrationStatus status)
        {
            var strStatus = string.Empty;
            switch (status)
            {
                case MigrationStatus.Completed:
                    strStatus = "Migration completed successfully";
                    break;
                case MigrationStatus.Cancelled:
                    strStatus = "Migration was cancelled.";
                    break;
                case MigrationStatus.Failed:
                    strStatus = "Migration failed";
                    break;
                case MigrationStatus.CompletedWithErrors:
                    strStatus = "Migration completed with errors";
                    break;
                case MigrationStatus.CompletedWithWarnings:
                    strStatus = "Migration completed with warnings";
                    break;
                // The Azure import outcomes have their own wording, separate from the migration
                // results.
                case MigrationStatus.Import2AzureSucceed:
                    strStatus = "Import to azure completed successfully";
                    break;
                case MigrationStatus.Import2AzureFailed:
                    strStatus = "Import to azure failed";
                    break;
                case MigrationStatus.InProgress:
                    strStatus = "Migration in Progress";
                    break;
                // Any status without a case here, including values added to the enum later, is
                // reported as a successful migration.
                default:
                    strStatus = "Migration completed successfully";
                    break;
            }
            return strStatus;
        }
    
}
}
