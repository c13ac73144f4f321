/*
 * Carries one migration module in MigrationTabItem; its shape matches OpenMigrationTabMessage
 * exactly.
 */
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Messages
{
    public class OpenAlfrescoMigrationTabMessage : MessageBase
    {
        public MigrationModule MigrationTabItem { get; set; }
    }
}
