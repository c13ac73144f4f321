using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>An explorer of a screen (ViewModelId) asks it to show a group's properties and members.</summary>
    public class ShowGroupPropertiesMessage
    {
        public Guid ViewModelId { get; set; }
        public SKGroup SKGroup { get; set; }
    }
}
