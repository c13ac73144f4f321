using System;

namespace Cyrenex.SPMigrator.SKModels.MessageType
{
    /// <summary>
    /// What the site copy options dialog of a screen (ViewModelId) returns on Ok: the template the site
    /// collection copy runs with.
    /// </summary>
    public class CopySiteCollectionTemplateMessage
    {
        public Guid ViewModelId { get; set; }
        public SKMigrationTemplate SKMigrationTemplate { get; set; }
    }
}
