namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Settings of a site-object migration.
    /// </summary>
    public class SKMigrationTemplate
    {
        public SKMigrationTemplate()
        {
        }

        public SKMigrationTemplate(SilentModeActionBehaviour silentModeActionBehaviour, ListCopyOption listCopyOption)
        {
            SilentModeActionBehaviour = silentModeActionBehaviour;
            ListCopyOption = listCopyOption;
        }

        public ListCopyOption ListCopyOption { get; set; }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get; set; }

        /// <summary>The screen (its ViewModelId) a template published to every screen is meant for.</summary>
        public System.Guid ViewModelId { get; set; }

        /// <summary>Whether the copy maps users and groups by the saved default mappings (else by none).</summary>
        public bool IsDefaultUserOrGroupMappings { get; set; }
    }
}
